using System.Collections.ObjectModel;

namespace TelroDor.ToolClasses
{
    /// <summary>
    /// The packages found in the WSPS folder; observable, so the bound lists follow changes.
    /// </summary>
    public class SolutionCollection<T> : ObservableCollection<T>
    {
    }
}
