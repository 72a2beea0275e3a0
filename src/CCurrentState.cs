/*
 * Holds the observable status of the main window: the connection and run flags, the operation in
 * progress, the two activity lamps, the loaded configuration path, the serial and the caption.
 * Bindings and other code subscribe to PropertyChanged and read the properties back. The event is
 * raised synchronously, on whatever thread calls the setter.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace DradaRel
{
    /// <summary>
    /// State of the main window shown in its status bar and read by the workers. Every setter
    /// raises PropertyChanged.
    /// </summary>
    public class CCurrentState : INotifyPropertyChanged
    {
        /// <summary>
        /// These are the kinds of work that can be in progress; Poll is the starting value given to
        /// currentOperation.
        /// </summary>
        public enum Operation
        {
            Poll,
            ReadConfig,
            WriteConfig,
            ChangePassword,
            ResetIPFilter
        }

        private string statusString = "";
        private bool isConnected = false;
        private bool isRunning = false;
        private bool isWritingConfig = false;
        /// <summary>
        /// This is a batch flag: callers set it while they build a list of writes and clear it
        /// afterwards, as CorrectTimeWindow does in a finally block.
        /// </summary>
        private bool isGroupWrite = false;
        private Operation currentOperation = Operation.Poll;
        /// <summary>
        /// Both lamps start Gray, the idle colour, until traffic changes them.
        /// </summary>
        private Brush greenColor = Brushes.Gray;
        private Brush redColor = Brushes.Gray;
        /// <summary>
        /// The strings start empty rather than null, so bound text shows blank before anything is
        /// set.
        /// </summary>
        private string configPath = "";
        private string serial = "";
        private string caption = "";

        /// <summary>
        /// All state starts from the field initializers above.
        /// </summary>
        public CCurrentState()
        {
        }

        public string StatusString
        {
            get { return statusString; }
            set
            {
                statusString = value;
                OnPropertyChanged("StatusString");
            }
        }

        public bool IsConnected
        {
            get { return isConnected; }
            set
            {
                isConnected = value;
                OnPropertyChanged("IsConnected");
            }
        }

        public bool IsRunning
        {
            get { return isRunning; }
            set
            {
                isRunning = value;
                OnPropertyChanged("IsRunning");
            }
        }

        public bool IsWritingConfig
        {
            get { return isWritingConfig; }
            set
            {
                isWritingConfig = value;
                OnPropertyChanged("IsWritingConfig");
            }
        }

        public bool IsGroupWrite
        {
            get { return isGroupWrite; }
            set
            {
                isGroupWrite = value;
                OnPropertyChanged("IsGroupWrite");
            }
        }

        public Operation CurrentOperation
        {
            get { return currentOperation; }
            set
            {
                currentOperation = value;
                OnPropertyChanged("CurrentOperation");
            }
        }

        /// <summary>
        /// Lamp of the sent requests; sendReceive flips it between Gray and LimeGreen.
        /// </summary>
        public Brush GreenColor
        {
            get { return greenColor; }
            set
            {
                greenColor = value;
                OnPropertyChanged("GreenColor");
            }
        }

        /// <summary>
        /// Lamp of the received answers: Red while data arrives, Gray otherwise.
        /// </summary>
        public Brush RedColor
        {
            get { return redColor; }
            set
            {
                redColor = value;
                OnPropertyChanged("RedColor");
            }
        }

        public string ConfigPath
        {
            get { return configPath; }
            set
            {
                configPath = value;
                OnPropertyChanged("ConfigPath");
            }
        }

        public string Serial
        {
            get { return serial; }
            set
            {
                serial = value;
                OnPropertyChanged("Serial");
            }
        }

        public string Caption
        {
            get { return caption; }
            set
            {
                caption = value;
                OnPropertyChanged("Caption");
            }
        }

        protected void OnPropertyChanged(string prop)
        {
            // With no subscribers the event is null, so this check prevents a
            // NullReferenceException; in that case the setter only stores the value.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
