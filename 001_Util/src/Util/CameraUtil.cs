/*
 * Declares an empty class whose only member is a public parameterless constructor.
 */
namespace PF.Util
{
    public class CameraUtil
    {
        public CameraUtil()
        {
        }
    }
}
