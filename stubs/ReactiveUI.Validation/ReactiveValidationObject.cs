// Stand-in for ReactiveUI.Validation (not served here): only what ElraTec uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace ReactiveUI.Validation.Helpers
{
    /// <summary>
    /// A ReactiveObject whose errors come from the DataAnnotations validation attributes on its
    /// properties: all are checked when it is made, and each again whenever it raises a change.
    /// </summary>
    public abstract class ReactiveValidationObject : ReactiveObject, INotifyDataErrorInfo
    {
        private readonly Dictionary<string, string[]> _errors = new Dictionary<string, string[]>();

        protected ReactiveValidationObject()
        {
            PropertyChanged += (_, e) => Validate(e.PropertyName);
            foreach (var property in GetType().GetProperties())
            {
                Validate(property.Name);
            }
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public bool HasErrors => _errors.Count > 0;

        public IEnumerable GetErrors(string propertyName) =>
            string.IsNullOrEmpty(propertyName) ? _errors.Values.SelectMany(e => e).ToArray()
            : _errors.TryGetValue(propertyName, out var errors) ? errors : Array.Empty<string>();

        private void Validate(string propertyName)
        {
            var property = propertyName == null ? null : GetType().GetProperty(propertyName);
            if (property == null || !property.IsDefined(typeof(ValidationAttribute), true))
            {
                return;
            }

            var results = new List<ValidationResult>();
            Validator.TryValidateProperty(property.GetValue(this), new ValidationContext(this) { MemberName = propertyName }, results);
            var errors = results.Select(r => r.ErrorMessage).ToArray();
            _errors.TryGetValue(propertyName, out var old);
            if (errors.SequenceEqual(old ?? Array.Empty<string>()))
            {
                return;
            }

            var hadErrors = HasErrors;
            if (errors.Length > 0)
            {
                _errors[propertyName] = errors;
            }
            else
            {
                _errors.Remove(propertyName);
            }

            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
            if (hadErrors != HasErrors)
            {
                this.RaisePropertyChanged(nameof(HasErrors));
            }
        }
    }
}
