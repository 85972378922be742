// 画面の基準位置.
public enum Anchor
{
	Center,
	LeftTop,
	RightTop,
	LeftDown,
	RightDown,
}
