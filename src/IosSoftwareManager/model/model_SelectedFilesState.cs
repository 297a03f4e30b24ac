/*
 * Declares an empty model class with only a parameterless constructor.
 */
namespace IosSoftwareManager.model
{
    public class model_SelectedFilesState
    {
        public model_SelectedFilesState()
        {
        }
    }
}
