/*
 * Base for view models that raises property change events and reports validation errors from
 * DataAnnotations attributes on the derived class's properties. Setters call the notify helpers
 * after storing a value. Data binding then asks the indexer for each property's error text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;

namespace FenvoDex.USCommon
{
    public class ViewModelBase : INotifyPropertyChanged, IDataErrorInfo
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling member's name. Inside a property setter, that is
        /// the property's name.
        /// </summary>
        public void RasiePropertyChanged([CallerMemberName] string propName = "")
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// The property named by a lambda such as () => Name.
        /// </summary>
        public void RasiePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            // The cast throws InvalidCastException if the lambda body is not a member access, such
            // as a method call.
            RasiePropertyChanged(((MemberExpression)propertyExpression.Body).Member.Name);
        }

        protected void OnPropertyChanged(string propName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propName));
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // The delegate is copied to a local first, so that a subscriber removed between the
            // check and the call cannot leave a null invocation.
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, eventArgs);
            }
        }

        private bool isLoad;
        public bool IsLoad
        {
            get =>isLoad; set
            {
                // The guard ensures that assigning the same value raises no event.
                if (isLoad == value) return;
                isLoad = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsLoad)));

                // Inside this setter, the caller name is "IsLoad". Together with the line above,
                // each change notifies subscribers twice with the same name.
                this.RasiePropertyChanged();
            }
        }

        private bool update;
        public bool Update
        {
            get =>update; set
            {

                if (update == value) return;
                update = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Update)));

                this.RasiePropertyChanged();
            }
        }

        /// <summary>
        /// Returning null reports no error for the object as a whole; only per-property errors come
        /// from the indexer.
        /// </summary>
        public string Error => null;

        public string this[string columnName]
        {
            get
            {
                var context = new ValidationContext(this);
                context.MemberName = columnName;
                List<ValidationResult> validationResults = new List<ValidationResult>();
                // GetProperty returns null when there is no public property named columnName, so
                // GetValue then throws NullReferenceException.
                var validateResult = Validator.TryValidateProperty(this.GetType().GetProperty(columnName).GetValue(this), context, validationResults);

                if (validationResults.Count > 0)
                {
                    return string.Join(Environment.NewLine, validationResults.Select(e => e.ErrorMessage));

                }
                // An empty string, not null, means the property passed validation.
                return "";
            }
        }
    }

    public class NameValidationRule : RequiredAttribute
    {
        public NameValidationRule()
        {
            // As a RequiredAttribute with default settings, this rule fails a null value and an
            // empty or whitespace-only string.
            this.ErrorMessage = "这是测试的";
        }
    }
}
