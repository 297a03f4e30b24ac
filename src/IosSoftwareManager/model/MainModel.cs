/*
 * Declares an empty model class with only a parameterless constructor.
 */
namespace IosSoftwareManager.model
{
    public class MainModel
    {
        public MainModel()
        {
        }
    }
}
