/*
 * Input validator that builds a formatted phone number as digits are typed, accepting only 0–9 and
 * inserting the bracket, space and dash itself. The loop runs i from 0 up to the current length,
 * so pos ends with the value for i equal to the length, and only that case appends to text. Text
 * grows toward the shape "(ddd) ddd-dddd".
 */
using UnityEngine;
using TMPro;
using System;

namespace TMPro
{
    [System.Serializable]
    public class TMP_PhoneNumberValidator : TMP_InputValidator
    {
        public override char Validate(ref string text, ref int pos, char ch)
        {
            Debug.Log("Trying to validate...");

            // Only the digits 0 - 9 are accepted; brackets, space and dash are inserted automatically.
            if (ch < '0' || ch > '9')
            {
                return (char)0;
            }

            // Example: "" becomes "(5" with pos 2, "(55" becomes "(555) " with pos 6, "(555) 12"
            // becomes "(555) 123-" with pos 10, and 14 characters is the full number; cases 4, 5
            // and 9 add a separator missing at those lengths, e.g. "(555" gets ") " before the
            // digit.
            int length = text.Length;
            for(int i=0;i<length+1;i=i+1){
                switch(i){
                    case 0:
                        if(i==length) text = "(" + ch;
                        pos = 2; break;
                    case 1:
                        if(i==length) text = text+ch;
                        pos = 2; break;
                    case 2:
                        if(i==length) text = text+ch;
                        pos = 3; break;
                    case 3:
                        if(i==length) text = text+ch+") ";
                        pos = 6; break;
                    case 4:
                        if(i==length) text = text+") "+ch;
                        pos = 7; break;
                    case 5:
                        if(i==length) text = text+" "+ch;
                        pos = 7; break;
                    case 6:
                        if(i==length) text = text+ch; 
                        pos = 7; break;
                    case 7:
                        if(i==length) text = text+ch;
                        pos = 8; break;
                    case 8:
                        if(i==length) text = text+ch+"-";
                        pos = 10; break;
                    case 9:
                        if(i==length) text = text+"-"+ch;
                        pos = 11; break;
                    case 10:
                        if(i==length) text = text+ch;
                        pos = 11; break;
                    case 11:
                        if(i==length) text = text+ch;
                        pos = 12; break;
                    case 12:
                        if(i==length) text = text+ch;
                        pos = 13; break;
                    case 13:
                        if(i==length) text = text+ch;
                        pos = 14; break;
                }
            }
            // The digit is returned even when text already has 14 characters and was not extended;
            // pos then stays 14.
            return ch;
        }
    }
}
