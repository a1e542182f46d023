/*
 * Reads the name and version of the assembly running this code from its full name. The full name
 * is a comma-separated string whose first part is the simple name.
 */
namespace DorraNo.IxlaNex.NewsAPI.Extension
{
    public class Product
    {
        public static string Version
        {
            get
            {
                string VerNum = string.Empty;

                char[] delimit = { ',' };
                string compPart;
                string targetPart = "Version=";

                // Trims spaces from each part and takes the text after the first part that starts
                // with Version=. If no part matches, the result is an empty string.
                foreach (string part in  System.Reflection.Assembly.GetExecutingAssembly().FullName.Split(delimit))
                {
                    compPart = part.Trim();

                    if (compPart.StartsWith(targetPart))
                    {
                        VerNum = compPart.Remove(0, targetPart.Length);
                        break;
                    }
                }

                return VerNum;
            }
        }

        public static string Name
        {
            get
            {
                //get first element, we really want the fullname minus version num etc.
                char[] delimit = { ',' };

                return System.Reflection.Assembly.GetExecutingAssembly().FullName.Split(delimit)[0];
            }
        }
    }
}
