using System;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Windows;

namespace CallaRel
{
    public static class TheRestOfThem
    {
        /// <summary>
        /// Depth 0 or less returns at once; larger depths are clamped to the frames available.
        /// </summary>
        public static void DisplayCallTree(int depth = 1)
        {
            if (depth < 1) { return; }

            var stackTrace = new System.Diagnostics.StackTrace(true);
            var frameCount = stackTrace.FrameCount;

            // Dont show calls from the last two calls on the stack. These are the calls that are done when we constructed the trace from above and is useless data.
            // And never show the first frame
            if (depth > (frameCount - 2)) { depth = (frameCount - 2); }

            if (depth < 1) { return; } // nothing left

            var txtIndent = "   ";

            // "2" means "skip all 'boring' calls"
            for (var z = 2; z < depth + 2; z++)
            {
                string TraceFile = stackTrace.GetFrame(z).GetFileName();
                var TraceFileShown = string.Empty;

                if (TraceFile != null)
                {
                    // Splitting on backslash assumes a Windows path; only the last one or two
                    // pieces are taken.
                    var TraceFileBits = TraceFile.Split(new char[] { '\\' });
                    var TraceFileBitsCount = TraceFileBits.Count();

                    if (TraceFileBitsCount > 1)
                    {
                        var TraceFile1 = TraceFileBits[TraceFileBitsCount - 2];
                        var TraceFile2 = TraceFileBits[TraceFileBitsCount - 1];
                        TraceFileShown = TraceFile1 + "\\" + TraceFile2;
                    }
                    else
                    {
                        var TraceFile1 = TraceFileBits[TraceFileBitsCount - 1];
                        TraceFileShown = TraceFile1;
                    }
                }

                Debug.WriteLine(string.Format("{0}{1}({2}): {3}", txtIndent, TraceFileShown, stackTrace.GetFrame(z).GetFileLineNumber(), stackTrace.GetFrame(z).GetMethod().Name));

                // A frame with no line number ends the walk, since the frames after it are assumed
                // to lack debug info too.
                if (stackTrace.GetFrame(z).GetFileLineNumber() < 1)
                {
                    break; // the rest of this call stuff is all hosed up, so nothing left 

                }
                txtIndent += "   ";
            }

            return;
        }

        public static string printableByte(int ival)
        {
            // Only the low eight bits are kept for non-negative input, e.g. 300 becomes 0x2C; a
            // negative value makes the byte cast throw when checked, or wraps otherwise.
            return printableByte((byte)(ival % 256));
        }

        public static string printableByte(byte bval) // a 'C' character
        {
            // Output is the hex form, with the quoted character appended when printable, e.g. 0x41
            // gives '\x41':"A".
            var retString = string.Format("'\\x{0:X2}'", bval);

            if (isPrint(bval))
            {
                var aCharString = new byte[3];
                aCharString[0] = 0x22;
                aCharString[1] = bval;
                aCharString[2] = 0x22;
                var foo = System.Text.Encoding.ASCII.GetString(aCharString);
                retString = retString + ":" + foo;
            }

            return retString;
        }

        public static string printableByteShort(byte bval) // a 'C' character for the comma seperated line
        {
            // Every result starts with a blank so values can be joined after commas.
            var retString = string.Format(" ");

            if (isPrint(bval))
            {
                var aCharString = new byte[1];
                aCharString[0] = bval;
                var foo = System.Text.Encoding.ASCII.GetString(aCharString);
                retString += foo;
            }
            else
            {
                retString += string.Format("\\x{0:X2}", bval);
            }

            return retString;
        }

        public static bool isPrint(int CharForCheck)
        {
            // Printable means space through tilde, the visible ASCII range.
            if (CharForCheck >= 0x20 && CharForCheck <= 0x7e)
            {
                return true;
            }

            return false;
        }

        // https://stackoverflow.com/questions/534967/how-can-i-iterate-over-an-objects-properties
        // This prints out all the properties of a class. Ok for testing sometimes.

        public static string GetAllProperties (object obj)
        {
            // Values come in the order reflection returns them; a null obj throws.
            return string.Join(" ", obj.GetType().GetProperties().Select(prop => prop.GetValue(obj)));
        }

        public static char ToUpper(this char c)
        {
            return char.ToUpper(c);
        }

        public static bool IsHex(this char c)
        {
            return Uri.IsHexDigit(c);
        }

        /// <summary>
        /// The value of a hex digit, e.g. 'C' gives 12; -1 for a char that is not one.
        /// </summary>
        public static int ToValue(this char c)
        {
            return "0123456789ABCDEF".IndexOf(char.ToUpper(c));
        }
    }
}
