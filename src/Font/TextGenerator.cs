using System.Text;

namespace PRL0HA216V1.Font
{
    public static class TextGenerator
    {
        /// <summary>
        /// The serial line is ASCII, so each UTF-16 character is written as four upper-case hex
        /// digits: "سالن 1" gives "063306270644064600200031".
        /// </summary>
        public static string ConvertToString(string Text)
        {
            StringBuilder Builder = new StringBuilder();

            foreach (char Character in Text)
            {
                Builder.Append(((int)Character).ToString("X4"));
            }

            return Builder.ToString();
        }
    }
}
