using UnityEngine;

namespace TMPro
{
    /// <summary>
    /// Custom text input validation script for entering digits (from 0 to 9)
    /// </summary>
    [System.Serializable]
    public class TMP_DigitValidator : TMP_InputValidator
    {
        public override char Validate(ref string text, ref int pos, char ch)
        {
            // Accepts only 0 to 9; returning 0 rejects the character.
            if(ch >= '0' && ch <= '9'){
                // Appends to the end, so the text grows only at its tail.
                text += ch;
                pos += 1;
                return ch;
            }
            else{
                return (char)0;
            }
        }
    }
}
