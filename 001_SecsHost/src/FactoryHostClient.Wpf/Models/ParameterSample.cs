/*
 * Edits one message parameter with live validation for a WPF form: setting Name, Type or Value
 * reruns validation of Value and raises ErrorsChanged. Validation either demands text when the
 * parameter is required or checks the value against its data type through SecsScalarValueHelper,
 * splitting integer types into list items first. The choices, tooltip and order position serve
 * display only.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using FactoryHostBackEnd.Helpers;

namespace FactoryHostClient.Wpf.Models
{
    /// <summary>
    /// Errors are reported through INotifyDataErrorInfo under the key "Value" only.
    /// </summary>
    public class ParameterSample : INotifyPropertyChanged, INotifyDataErrorInfo
    {
        private string _name = string.Empty;
        private string _code = string.Empty;
        private string _type = string.Empty;
        private string _value = string.Empty;
        /// <summary>
        /// Holds at most one entry, "Value", with a single message; it is rebuilt on each
        /// validation.
        /// </summary>
        private readonly Dictionary<string, List<string>> _errors = new Dictionary<string, List<string>>();

        public string Name
        {
            get => _name;
            set { _name = value; OnPropertyChanged(); ValidateValue(); }
        }

        public string Code
        {
            get => _code;
            // Unlike Name, Type and Value, setting Code does not revalidate.
            set { _code = value; OnPropertyChanged(); }
        }

        public string Type
        {
            get => _type;
            set { _type = value; OnPropertyChanged(); ValidateValue(); }
        }

        public string Value
        {
            get => _value;
            set { _value = value; OnPropertyChanged(); ValidateValue(); }
        }

        /// <summary>
        /// 必須フラグ：true の場合、空文字を許可しない
        /// </summary>
        public bool IsRequired { get; set; } = false;

        /// <summary>
        /// 許容値ドロップダウン候補（ポインタ/列挙パラメータ用）。
        /// </summary>
        public IReadOnlyList<string>? ValueChoices { get; set; }

        /// <summary>候補が付与されているか</summary>
        public bool HasValueChoices
        {
            get
            {
                var c = ValueChoices;
                return c != null && c.Count > 0;
            }
        }

        /// <summary>パラメータのツールチップ。</summary>
        public string? Tooltip { get; set; }

        /// <summary>パラメータの並び順。</summary>
        public int OrderPosition { get; set; }

        /// <summary>
        /// IsRequired is read here, but setting it does not revalidate, so it takes effect on the
        /// next change to Name, Type or Value.
        /// </summary>
        private void ValidateValue()
        {
            _errors.Clear();
            if (IsRequired && string.IsNullOrWhiteSpace(Value))
            {
                _errors["Value"] = new List<string> { "This field is required" };
            }
            else if (!string.IsNullOrWhiteSpace(Value) && !string.IsNullOrWhiteSpace(Type))
            {
                // Tokens are checked in order and only the first rejected one's message is kept;
                // for type "U1" and "11,13,x", "11" and "13" are checked before "x".
                foreach (var token in SplitNumericListTokens(Value, Type))
                {
                    var error = SecsScalarValueHelper.ValidateParameterValue(token, Type, false);
                    if (error != null)
                    {
                        _errors["Value"] = new List<string> { error };
                        break;
                    }
                }
            }
            // Raised after every run, whether or not the errors changed.
            OnErrorsChanged("Value");
        }

        /// <summary>
        /// U1/I1/U2/I2/U4/I4/U8/I8 values may be lists separated by comma, semicolon or whitespace.
        /// Validate each segment so a valid list like "11,13,15,17,18" is not rejected
        /// as a whole comma-separated string.
        /// </summary>
        private static IEnumerable<string> SplitNumericListTokens(string value, string dataType)
        {
            // Trimmed and upper-cased, so " u4 " still counts as a numeric list type.
            var normalized = dataType.Trim().ToUpperInvariant();
            var isNumericList = normalized is
                "U1" or "I1" or "U2" or "I2" or "U4" or "I4" or "U8" or "I8";
            if (!isNumericList)
                return new[] { value };

            // Comma, semicolon and whitespace all separate items; "11; 13\n15" gives "11", "13"
            // and "15".
            var tokens = value.Split(new[] { ',', ';', ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            // A value made only of separators, such as ",,", yields no tokens, so nothing is
            // checked and no error is recorded.
            return tokens.Length > 0
                ? tokens.Select(t => t.Trim())
                : Array.Empty<string>();
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        public event EventHandler<DataErrorsChangedEventArgs>? ErrorsChanged;

        public IEnumerable GetErrors(string? propertyName)
        {
            // Returns null for a null name or for a name with no errors.
            if (propertyName == null || !_errors.TryGetValue(propertyName, out var errorMessages))
                return null!;
            return errorMessages;
        }

        public bool HasErrors => _errors.Count > 0;

        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void OnErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
    }
}
