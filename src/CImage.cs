/*
 * Declares a class whose only member is an empty parameterless constructor.
 */
namespace PET_Viewer
{
    public class CImage
    {

        public CImage() {}

    }
}
