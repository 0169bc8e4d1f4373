namespace Calmenia.BookEngine.ChalkBox{
    /// <summary>
    /// ICalmeniaBkEngChalkboxIntroPhaseCanvasAnimListener interface.
    /// 
    /// Implemented right now by CalmeniaBkEngChalkboxIntroPhase, communicates with the object that sends the stigma animation when it's ended
    /// </summary>
    ///
    public interface ICalmeniaBkEngChalkboxIntroPhaseCanvasAnimListener{
		
		//triggered by this class to communicate that an animation has ended (using its name)
		void OnAnimationDone(string name);
		
    }
}
