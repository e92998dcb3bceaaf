using System.Drawing;

namespace DalnoLin.SSIS
{
    /// <summary>
    /// Simple class that holds a message and an icon that describes
    /// whether the message is an error or a warning.
    /// </summary>
    public class WarningOrError
    {
        private bool _isError;
        private string _message;

        public WarningOrError(bool isError, string message)
        {
            _isError = isError;
            _message = message;
        }

        public bool IsError { get { return _isError; } }
        public Icon Icon
        {
            get
            {
                // Errors get the exclamation icon and warnings the information icon. The choice
                // rests only on the flag given at construction.
                if (_isError) return SystemIcons.Exclamation;
                return SystemIcons.Information;
            }
        }
        public string Message { get { return _message; } }
    }
}
