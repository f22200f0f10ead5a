/*
 * Declares a class with no fields and only an empty parameterless constructor.
 */
namespace PET_Viewer
{
    public class CFiFloodFill
    {

        public CFiFloodFill()
        {}

    }
}
