namespace Clunky
{
    /// <summary>
    /// Who says a Dialog.Phrase: the speaker's name and the face they are shown with.
    /// </summary>
    public class DialogPortrait
    {
        public string name;
        public string face;

        public DialogPortrait(string name, string face)
        {
            this.name = name;
            this.face = face;
        }
    }
}
