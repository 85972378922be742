// 地形. 名前で保存される. Rail22からRail86までは連続していること(範囲で判定している).
public enum FieldObject
{
	/// <summary>
	/// Empty has value 0, the default of any FieldObject field.
	/// </summary>
	Empty,
	Rock,
	Hole,
	SpikeRock,
	FireMountain,
	Rail22,
	Rail88,
	Rail82,
	Rail46,
	Rail44,
	Rail66,
	Rail84,
	Rail42,
	Rail26,
	Rail86,
}
