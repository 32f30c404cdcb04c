namespace NickNameChoose
{
    public static class NickNameChooser
    {
        public const int MaxLength = 16;

        // As UIInput.onValidate: letters, digits, '_' and '-' up to MaxLength characters; 0 refuses the character.
        public static char CustomValidator(string text, int charIndex, char addedChar)
        {
            if (text.Length >= MaxLength || !(char.IsLetterOrDigit(addedChar) || addedChar == '_' || addedChar == '-'))
            {
                return (char)0;
            }
            return addedChar;
        }
    }
}
