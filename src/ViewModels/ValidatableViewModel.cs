/*
 * Validates the derived view model with a FluentValidation validator, keeping one message per
 * property and raising change notifications so bound views refresh. Edits trigger nothing until
 * Validate has run once. After that, OnValueChanged re-validates on the main thread 500 ms after
 * the last change.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentValidation;

namespace TelviRia.ViewModels;

public abstract partial class ValidatableViewModel<T> : ObservableObject where T : class
{
    private readonly IValidator<T> _validator;
    private readonly Dictionary<string, string> _errors;

    private bool _validatedOnce;
    private CancellationTokenSource? _debounceCts;
    private readonly TimeSpan _debounceDelay;

    protected ValidatableViewModel(IValidator<T> validator)
    {
        _validator = validator;
        _errors = [];
        _debounceDelay = TimeSpan.FromMilliseconds(500);
    }

    public IReadOnlyDictionary<string, string> Errors => _errors;

    public string GetError(string propertyName)
    {
        return _errors.TryGetValue(propertyName, out var error) ? error : string.Empty;
    }

    public bool Validate()
    {
        _validatedOnce = true;
        _errors.Clear();

        // The derived class must itself be a T, or this cast throws.
        var result = _validator.Validate((T)(object)this);

        if (!result.IsValid)
        {
            foreach (var failure in result.Errors)
            {
                // When one property has several failures, the last message overwrites the earlier
                // ones.
                _errors[failure.PropertyName] = failure.ErrorMessage;
            }
        }

        OnPropertyChanged(nameof(Errors));
        OnErrorsChanged();

        return result.IsValid;
    }

    [RelayCommand]
    public void OnValueChanged()
    {
        if (!_validatedOnce)
            return;

        // Cancelling the pending delay leaves its continuation with a task that did not complete
        // successfully, so a burst of edits yields one Validate after the final edit.
        _debounceCts?.Cancel();
        _debounceCts = new CancellationTokenSource();
        var token = _debounceCts.Token;

        Task.Delay(_debounceDelay, token).ContinueWith(t =>
        {
            if (t.IsCompletedSuccessfully)
            {
                MainThread.BeginInvokeOnMainThread(() => Validate());
            }
        }, TaskScheduler.Default);
    }

    private void OnErrorsChanged()
    {
        foreach (var key in _errors.Keys)
        {
            OnPropertyChanged($"Errors[{key}]");
        }
    }
}
