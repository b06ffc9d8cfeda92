using System.ComponentModel;

namespace InsightConnect.Interfaces;

/// <summary>
/// A source of the loader's message, updated while a long job runs.
/// </summary>
public interface ILoader : INotifyPropertyChanged
{
    string LoaderTitle { get; }
}
