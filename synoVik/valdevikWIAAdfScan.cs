/*
 * Declares a scanner class holding private device, extension and format fields.
 */
namespace synoVik
{
    public class valdevikWIAAdfScan
    {
        string DeviceID;
        string FileExtension;
        string ImageFormat;

        
        public valdevikWIAAdfScan() { }
    }
}
