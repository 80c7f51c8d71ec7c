/*
 * Plays the head-office interview as a coroutine that scores Bravelix's answers and then moves the
 * story on. Each spoken line is followed by a loop that yields until the player continues. Each
 * question resets the shared chosenIndex to -1, offers choices whose callback stores the picked
 * index, and then yields until that index changes. Some answers add to or subtract from
 * Bravelix.interviewResult, and a few pick which lines follow, using Bravelix.marcyFired and a
 * local flag. Scene setup comes first; story advance and cleanup run only if the caller keeps
 * iterating to the end.
 */
using System.Collections.Generic;
using System.Linq;
using Clunky;

namespace TheGame {
  static public partial class TheJumbomart {

	/// <summary>
	/// Coroutine for the head-office interview: each yield hands control back for one frame, so the
	/// scene runs across many updates. Bravelix.interviewResult starts at 0 and moves one point per
	/// scored answer. The calls that set its range are the first-question "no" (-1), dependability
	/// (+1), union (-1/+1), unionizer naming or firing (-1/+1), Diane's departure (-1/+1), the
	/// follow-up (-1/+1), the fight (+1 always) and the job offer (+1/-1), so it ends between -7
	/// and +7.
	/// </summary>
	public static IEnumerable<int> InterviewPart1() {

	  // One index is shared by every question and captured by each choice callback. Valid choices
	  // start at 0, so -1 is written before each offer and means no answer has arrived yet.
	  var chosenIndex = 0;

	  // The two investigators are the AI entries named "Serious Man 1" and "Serious Man 2"; the
	  // locals wayne and marcy only name the speakers, and marcy is not the associate checked by
	  // Bravelix.marcyFired.
	  var bravelix = Player.ThePlayer;
	  var wayne = AI.Get("Serious Man 1");
	  var marcy = AI.Get("Serious Man 2");
	  // Setup runs before the cast is framed, and CleanupScene at the end closes it. Stopping the
	  // enumeration early means cleanup is never reached.
	  Script.SetupScene();
	  var people = new List<Thing>();
	  people.Add(bravelix);
	  people.Add(wayne);
	  people.Add(marcy);
	  Dialog.FrameScene(people, false);

	  // Reset here so that a replayed interview starts from zero instead of adding to an earlier
	  // total.
	  Bravelix.interviewResult = 0;

	  // Every SayAndContinue is paired with a loop that yields one frame at a time while
	  // Dialog.IsWaitingForContinue is true, so the next line is not issued until the player
	  // continues.
	  Dialog.SayAndContinue(wayne, "Bravelix, right?");
	  while (Dialog.IsWaitingForContinue) yield return 0;
	  Dialog.SayAndContinue(bravelix, "Yeah... Hi. I'm looking for Wanda.");
	  while (Dialog.IsWaitingForContinue) yield return 0;

	  Dialog.SayAndContinue(marcy, "Wanda Green has been dismissed.\nWe're here from HQ to take stock of her alleged misconduct.");
	  while (Dialog.IsWaitingForContinue) yield return 0;
	  // Say, unlike SayAndContinue, gets no continue wait here; the choices are offered straight
	  // after it.
	  Dialog.Say(wayne, "We would like to speak with you.\nMrs. Green claims that you two have been collaborating.");
	  // If this reset were missing, a leftover index from an earlier question would end the wait
	  // loop at once.
	  chosenIndex = -1;
	  Dialog.OfferChoices(new[] { "A little, yeah.",
							   "Uh...",
							   "Not really." },
	  delegate(int choice) {
		chosenIndex = choice;
	  });
	  while (chosenIndex == -1) yield return 0;
	  while (Dialog.IsWaitingForContinue) yield return 0;
	  // Only "Not really." (2) costs a point; the other two answers leave the score unchanged.
	  switch (chosenIndex) {
	  case 0://yes
		break;
	  case 1://hesitate
		break;
	  case 2://no
		Bravelix.interviewResult--;
		break;
		}

	  // Bravelix says this whatever was chosen, so the dialog does not branch on the first answer.
	  Dialog.SayAndContinue(bravelix, "I mean... she's my boss.\nI just do what she says.");
	  while (Dialog.IsWaitingForContinue) yield return 0;

	  Dialog.SayAndContinue(wayne, "It appears someone falsified inventory reports to conceal theft.");
	  while (Dialog.IsWaitingForContinue) yield return 0;
	  Dialog.Say(marcy, "Although managers are responsible for personally filing inventory reports,\nMrs. Green claims she trusted this duty to you.");
	  chosenIndex = -1;
	  // The pick between these two answers is read by nothing after the wait. Both lead to the
	  // same reply and neither changes the score.
	  Dialog.OfferChoices(new[] { "She must be mistaken!",
							   "She's lying!" },
	  delegate(int choice) {
		chosenIndex = choice;
	  });
	  while (chosenIndex == -1) yield return 0;
	  while (Dialog.IsWaitingForContinue) yield return 0;

	  // 0 "She must be mistaken!",
	  // 1"She's lying!"

	  Dialog.SayAndContinue(bravelix, "I'm sure I never filed any inventory reports.");
	  while (Dialog.IsWaitingForContinue) yield return 0;

	  Dialog.SayAndContinue(wayne, "We have strong evidence that she has been lying.\nBut security footage does show that you spoke to Mrs. Green frequently.");
	  while (Dialog.IsWaitingForContinue) yield return 0;
	  Dialog.Say(marcy, "What was the nature of your work with Mrs. Green?");
	  chosenIndex = -1;
	  // This answer is also unscored; all three lead to the same "Uh huh." reply.
	  Dialog.OfferChoices(new[] { "We just liked to chat sometimes.",
							   "She loaned me some money.",
							   "She made me help her fire people!" },
	  delegate(int choice) {
		chosenIndex = choice;
	  });
	  while (chosenIndex == -1) yield return 0;
	  while (Dialog.IsWaitingForContinue) yield return 0;

	  Dialog.SayAndContinue(wayne, "Uh huh.");
	  while (Dialog.IsWaitingForContinue) yield return 0;

	  Dialog.SayAndContinue(marcy, "Relax, we are not accusing you of anything.");
	  while (Dialog.IsWaitingForContinue) yield return 0;

	  Dialog.SayAndContinue(marcy, "We have several accounts confirming that you had not been seen working\nat all during the time frame when this incident took place.");
	  while (Dialog.IsWaitingForContinue) yield return 0;

	  Dialog.SayAndContinue(wayne, "However, Mrs. Green's position is suddenly open.\nWe stand to lose a lot of money if we can't replace her immediately.");
	  while (Dialog.IsWaitingForContinue) yield return 0;

	  Dialog.SayAndContinue(marcy, "So we are looking to promote from within the store.\nIt seems that lately Mrs. Green trusted many responsibilities to you.");
	  while (Dialog.IsWaitingForContinue) yield return 0;
	  Dialog.Say(marcy, "Would you say that you are a highly dependable person?");
	  chosenIndex = -1;
	  Dialog.OfferChoices(new[] { "Definitely.",
							   "Sometimes.",
							   "Honestly... no." },
	  delegate(int choice) {
		chosenIndex = choice;
	  });
	  while (chosenIndex == -1) yield return 0;
	  while (Dialog.IsWaitingForContinue) yield return 0;
	  // "Definitely." (0) falls through to the same increment as "Honestly... no." (2).
	  // "Sometimes." (1) adds nothing, so this question can only raise the score.
	  switch (chosenIndex) {
	  case 0://yes
	  case 2://no
		Bravelix.interviewResult++;
		break;
	  }
	  // Only the honest "no" gets the laughing reply; both other answers get "Uh huh."
	  if (chosenIndex == 2) {
		Dialog.SayAndContinue(wayne, "Ha ha! Well at least you're honest.\nThat's an improvement over your predecessor.");
		while (Dialog.IsWaitingForContinue) yield return 0;
	  } else {
		Dialog.SayAndContinue(marcy, "Uh huh.");
		while (Dialog.IsWaitingForContinue) yield return 0;
	  }

	  Dialog.SayAndContinue(wayne, "We asked your coworkers for their opinions on your leadership skills.\nThey had some... interesting responses.");
	  while (Dialog.IsWaitingForContinue) yield return 0;
	  Dialog.Say(marcy, "Is it true that you asked multiple associates about starting a union?");
	  chosenIndex = -1;
	  Dialog.OfferChoices(new[] {
		"That was Wanda's idea!",
		"Yes.",
		"No.",
		"It was a trick to uncover unionizers." },
	  delegate(int choice) {
		chosenIndex = choice;
	  });
	  while (chosenIndex == -1) yield return 0;
	  while (Dialog.IsWaitingForContinue) yield return 0;

	  // 0 "That was Wanda's idea!",
	  // 1 "Yes",
	  // 2"No",
	  // 3"It was a trick to uncover unionizers."
	  switch (chosenIndex) {
	  // "No." (2) loses a point and the unionizer-trick answer (3) gains one. "That was Wanda's
	  // idea!" (0) and "Yes." (1) match no case and leave the score as it is.
	  case 2:
		Bravelix.interviewResult--;
		break;
	  case 3:
		Bravelix.interviewResult++;
		break;
		}

	  Dialog.SayAndContinue(marcy, "We absolutely do not want anyone to start a union here.\nBut that's why we need leaders who can engage associates on this issue.");
	  while (Dialog.IsWaitingForContinue) yield return 0;
	  Dialog.SayAndContinue(wayne, "And convince them that unions are wrong.");
	  while (Dialog.IsWaitingForContinue) yield return 0;

	  Dialog.SayAndContinue(marcy, "Fortunately our investigation identified the associate\nwho is largely responsible for attempting to start a union.");
	  while (Dialog.IsWaitingForContinue) yield return 0;

	  // When the associate has already been fired, no question is asked and a point is always
	  // lost. Otherwise Bravelix is asked to name the unionizer.
	  if (Bravelix.marcyFired) {
		Dialog.SayAndContinue(marcy, "...but she was fired for questionable reasons.\nWe understand you had an open dialogue with her about unions.");
		while (Dialog.IsWaitingForContinue) yield return 0;
		Dialog.SayAndContinue(wayne, "We would have liked if you could continue speaking with her.\nWe have found that firing unionizers only creates more unrest.");
		while (Dialog.IsWaitingForContinue) yield return 0;
		Bravelix.interviewResult--;
	  } else {
		Dialog.Say(marcy, "Have you also identified this person?");
		chosenIndex = -1;
		// The explicit OnChoiceDelegate wrapper does the same as the bare anonymous methods passed
		// elsewhere; C# converts either form to the delegate type.
		Dialog.OfferChoices(new[] { "Marcy.",
								 "Trina.",
								 "Dean.",
								 "I don't know." },
							new Dialog.OnChoiceDelegate(delegate(int choice) {
		  chosenIndex = choice;
		}));
		while (chosenIndex == -1) yield return 0;
		while (Dialog.IsWaitingForContinue) yield return 0;

		// Only "Marcy." (index 0) is the expected name and earns a point.
		if (chosenIndex == 0) {
		  Dialog.SayAndContinue(marcy, "Right. We're pleased that you have open discussions with her,\nand we hope you can convince her that a union is unnecessary.");
		  while (Dialog.IsWaitingForContinue) yield return 0;
		  Bravelix.interviewResult++;
		} else {
		  Bravelix.interviewResult--;
		  if (chosenIndex != 3) {
			Dialog.SayAndContinue(wayne, "I'm sorry, that's not right.");
			while (Dialog.IsWaitingForContinue) yield return 0;
		  }
		  Dialog.SayAndContinue(marcy, "We had hoped that you had a report with the unionizer.\nNonetheless she claims that you approached her about the issue.");
		  while (Dialog.IsWaitingForContinue) yield return 0;
		  Dialog.SayAndContinue(wayne, "We want you to continue with a friendly, open dialogue.\nWe want to prevent unionization, but without the backlash we've seen from more aggressive tactics.");
		  while (Dialog.IsWaitingForContinue) yield return 0;
		}
	  }

	  Dialog.SayAndContinue(marcy, "We were surprised that Ms. Diane Quan volunteered high praise for you,\neven though she no longer works here.");
	  while (Dialog.IsWaitingForContinue) yield return 0;
	  Dialog.Say(wayne, "She had come to the store pleading for her job.\nShe apparently was let go last week. Do you know the circumstances?");
	  // Set only when Bravelix says he doesn't know why Diane left, so a later admission that he was
	  // involved can be caught as a contradiction.
	  var headQuartersIsDisappointedInBravelix = false;
	  chosenIndex = -1;
	  Dialog.OfferChoices(new[] { "She left without permission.",
							   "No.",
							   "Wanda tricked her." },
							new Dialog.OnChoiceDelegate(delegate(int choice) {
				chosenIndex = choice;
	  }));
	  while (chosenIndex == -1) yield return 0;
	  while (Dialog.IsWaitingForContinue) yield return 0;
	  // No case scores here; each ends with a Say whose question the next choice list answers.
	  // Only "No." (1) sets the flag for the contradiction check further on.
	  switch (chosenIndex) {
		// 0 "She left without permission"
	  case 0:
		Dialog.Say(wayne, "Did you speak to her that day?");
		break;
		// 1 "No.",
	  case 1:
		headQuartersIsDisappointedInBravelix = true;
		Dialog.Say(wayne, "She left the store during her shift.\nDid you speak to her that day?");
		break;
		// 2 "Wanda tricked her."
	  case 2:
		Dialog.Say(wayne, "How do you know? Did you speak to Diane that day?");
		break;
	  }
	  // Reset again: the previous answer's index (0 to 2) would otherwise satisfy the wait loop
	  // immediately.
	  chosenIndex = -1;
	  Dialog.OfferChoices(new[] { "I don't remember exactly.",
							   "Yes, Wanda had me convince her to leave...", },
							new Dialog.OnChoiceDelegate(delegate(int choice) {
		chosenIndex = choice;
	  }));
	  while (chosenIndex == -1) yield return 0;
	  while (Dialog.IsWaitingForContinue) yield return 0;
	  if (chosenIndex == 0) {
		Bravelix.interviewResult--;
		Dialog.SayAndContinue(marcy, "Well, she left. But of course a pregnant woman shouldn't\nbe doing heavy-duty work.");
		while (Dialog.IsWaitingForContinue) yield return 0;
		Dialog.Say(wayne, "What do you think we should do next?");
	  } else {
		Dialog.SayAndContinue(bravelix, "Wanda said she needed to fire Diane because she couldn't\naccomodate Diane's pregnancy with light duty work.");
		while (Dialog.IsWaitingForContinue) yield return 0;
		// Admitting involvement scores by the earlier answer. Example: "No." then "Yes, Wanda had
		// me..." gives -1 with the contradiction line; "Wanda tricked her." then the same
		// admission gives +1.
		if (headQuartersIsDisappointedInBravelix) {
		  Dialog.SayAndContinue(marcy, "But you just told us that you don't know the circumstances of her departure.");
		  while (Dialog.IsWaitingForContinue) yield return 0;
		  Bravelix.interviewResult--;
		} else {
		  Bravelix.interviewResult++;
		}
		// Both branches end with a Say asking what to do next, so the choice list below answers
		// either path.
		Dialog.Say(wayne, "Well... you did the right thing by sending Diane home.\nWhat do you think we should do next?");
	  }

	  chosenIndex = -1;
	  Dialog.OfferChoices(new[] { "Re-hire her and find some light duty work.",
							   "I don't know.",
							   "Let her find some other work." },
							new Dialog.OnChoiceDelegate(delegate(int choice) {
		chosenIndex = choice;
	  }));
	  while (chosenIndex == -1) yield return 0;
	  while (Dialog.IsWaitingForContinue) yield return 0;

	  switch (chosenIndex) {
		// 0 "Re-hire her and find some light duty work."
	  case 0:
		Bravelix.interviewResult++;
		Dialog.SayAndContinue(wayne, "You're right. But Wanda already has too many\npeople she promised light duty work.");
		while (Dialog.IsWaitingForContinue) yield return 0;
		break;

		// 1 "I don't know.",
	  case 1:
		Bravelix.interviewResult--;
		Dialog.SayAndContinue(wayne, "Careful. We only accept so many \"I don't know's\".\nObviously we need to re-hire her.");
		while (Dialog.IsWaitingForContinue) yield return 0;
		break;

		//2 "Let her find some other work."
	  case 2:
		Bravelix.interviewResult--;
		Dialog.SayAndContinue(marcy, "With her skills? Not likley.\nWe should re-hire her and give her light duty.");
		while (Dialog.IsWaitingForContinue) yield return 0;
		Dialog.SayAndContinue(wayne, "Her sob story could spark a class action suit.\nA manager has to keep the whole company in mind, not just the budget.");
		while (Dialog.IsWaitingForContinue) yield return 0;
		break;
	  }
	  // Said after every follow-up answer, before the fight question.
	  Dialog.SayAndContinue(wayne, "If you become manager you will need to find someone\nelse to reduce their hours. Someone less... potentially litigious.");
	  while (Dialog.IsWaitingForContinue) yield return 0;

	  Dialog.Say(marcy, "Alright, we're almost done. Just one more thing.\nWe heard you got in a fight with an associate named Wayne?");
	  chosenIndex = -1;
	  // All three options are filler: whatever Bravelix picks, the next line always adds a point.
	  Dialog.OfferChoices(new[] { "I...",
							   "Uh...",
							   "Well...", }, delegate(int choice) {
		chosenIndex = choice;
	  });
	  while (chosenIndex == -1) yield return 0;
	  while (Dialog.IsWaitingForContinue) yield return 0;
	  // This point is added unconditionally after the filler choice, so the fight question can
	  // only raise the score.
	  Bravelix.interviewResult++;
	  Dialog.SayAndContinue(wayne, "We had that guy in here earlier.\nHe seemed like a real pile of human garbage.");
	  while (Dialog.IsWaitingForContinue) yield return 0;
	  Dialog.SayAndContinue(marcy, "Yeah, nice job giving him the business.\nJust remember to keep it profesh' from here on out.");
	  while (Dialog.IsWaitingForContinue) yield return 0;

	  Dialog.Say(wayne, "As I said, we're looking for an associate to replace Wanda as store manager.\nWould you want the job?");
	  chosenIndex = -1;
	  Dialog.OfferChoices(new[] { "Yes.", "No.", "I need to think it over.", }, delegate(int choice) {
		chosenIndex = choice;
	  });
	  while (chosenIndex == -1) yield return 0;
	  while (Dialog.IsWaitingForContinue) yield return 0;
	  // Accepting (0) gains a point. Refusing (1) and asking for time (2) share the same decrement
	  // through the case fall-through.
	  switch (chosenIndex) {
	  case 0:
		Bravelix.interviewResult++;
		break;
	  case 1:
	  case 2:
		Bravelix.interviewResult--;
		break;
	  }
	  Dialog.SayAndContinue(wayne, "Thanks for cooperating, Bravelix. You can take the day off. You'll hear from us soon.");
	  while (Dialog.IsWaitingForContinue) yield return 0;
	  Dialog.SayAndContinue(bravelix, "...Thanks!");
	  while (Dialog.IsWaitingForContinue) yield return 0;

	  // Reached only after the final continue, so the story moves to WandaFired once the whole
	  // interview has played out and interviewResult holds its final value.
	  Bravelix.AdvanceStory(Bravelix.StoryProgress.WandaFired);

	  // Pairs with SetupScene at the start, and runs after the story has been advanced.
	  Script.CleanupScene();
	}
  }
}
