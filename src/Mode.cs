// モード(Main.ChangeModeで切り替える). 名前がモードのGameObject名になる.
public enum Mode
{
	/// <summary>
	/// Setup has value 0, the default of any Mode field.
	/// </summary>
	Setup,
	Game,
	NextInstant,
	SelectStage,
	DeckEdit,
	DebugMenu,
}
