// アイテム. 名前で保存される.
public enum Item
{
	None,
	Attack1,
	Heal1,
	AddStamina,
	RemoveTerrain1,
	Coin,
}
