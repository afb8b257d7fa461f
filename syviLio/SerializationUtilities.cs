/*
 * Converts strings to and from byte arrays using ASCII, one byte per character.
 */
using System.Text;

namespace syviLio
{
    public class SerializationUtilities
    {
        public static byte[] StringToByteArray(string str)
        {
            ASCIIEncoding encoding = new ASCIIEncoding();
            // Characters outside ASCII are encoded as '?', so such text does not round-trip.
            return encoding.GetBytes(str);
        }
        public static string ByteArrayToString(byte[] arr)
        {
            ASCIIEncoding encoding = new ASCIIEncoding();
            return encoding.GetString(arr);
        }
     }
}
