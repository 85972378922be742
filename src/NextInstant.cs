public class NextInstant : ModeBase {

	/// <summary>
	/// Runs once. Every branch calls ChangeMode, which destroys this object.
	/// </summary>
	void Start () {
        if (PrefsMan.isInstantDungeon) {
            PrefsMan.UpdateInstantDungeon();
            Main.ChangeMode(Mode.Game);
        } else if (PrefsMan.isSolverMode) {
            PrefsMan.nowStageId++;
            // The flag is read again after nowStageId moves on. Only if it now reads false are the
            // solved stages written, nowStageId put back on the range's first stage and the range reset.
            if (!PrefsMan.isSolverMode) {
                ResourceManager.WriteAllText("solvedstage_"+PrefsMan.solverModeStart+"-"+PrefsMan.solverModeEnd+".txt", PrefsMan.solverModeSolvedString);
                PrefsMan.nowStageId          = PrefsMan.solverModeStart;
                PrefsMan.solverModeStart     = -1;
                PrefsMan.solverModeEnd       = -1;
                Main.ChangeMode(Mode.DebugMenu);
            } else {
                Main.ChangeMode(Mode.Game);
            }
        } else if (Params.stage[PrefsMan.nowStageId].nextStage != null) {
            PrefsMan.nowStageId = Params.stage[PrefsMan.nowStageId].nextStage.stageListId;
            Main.ChangeMode(Mode.Game);
        } else {
            Main.ChangeMode(Mode.SelectStage);
        }
	}
}
