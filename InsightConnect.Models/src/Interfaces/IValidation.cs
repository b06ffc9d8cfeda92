/*
 * Contracts for observable values that are checked against a collection of rules, where each rule
 * tests one value and carries its own error message.
 */
using System.ComponentModel;
using InsightConnect.Common.Observable;

namespace InsightConnect.Models.Interfaces;

public interface IValidatable<T> : INotifyPropertyChanged
{
    ObservableRangeCollection<IValidationRule<T>> Validations { get; }
    string ErrorMessage { get; }
    bool Validate();

    bool IsValid
    {
        get;
        set;
    }
}

public interface IValidationRule<T>
{
    string ErrorMessage
    {
        get;
        set;
    }
    
    bool Check(T value);
}
