/*
 * Holds the story checkpoints for one day of Bravelix's story: when it starts, the progress needed
 * to play or to sleep, when it is complete, and the Winkali progress range paired with it. The
 * constructor only copies these values.
 */
namespace TheGame
{

public class BravelixDay
{
	public Bravelix.StoryProgress dayStarted;
	public Bravelix.StoryProgress readyToPlay;
	public Bravelix.StoryProgress readyToSleep;
	public Bravelix.StoryProgress dayComplete;
	public Winkali.StoryProgress winkMin;
	public Winkali.StoryProgress winkMax;

	public BravelixDay(Bravelix.StoryProgress started, Bravelix.StoryProgress minToPlay,
		Bravelix.StoryProgress minToSleep, Bravelix.StoryProgress complete,
		Winkali.StoryProgress winkMinProgress, Winkali.StoryProgress winkMaxProgress)
	{
		dayStarted = started;
		readyToPlay = minToPlay;
		readyToSleep = minToSleep;
		dayComplete = complete;
		winkMin = winkMinProgress;
		winkMax = winkMaxProgress;
	}
}

}
