/*
 * Provides a disposable lock that serialises access to the shared configuration singleton, a
 * protocol wrapper that notifies on every assignment, and an item shown by its text.
 */
using System;
using System.Windows;
using Telerik.Windows.Controls;
using System.Threading;
using OBRAZO;
using OBRAZO.DataModels;

namespace MyoPULSE3
{
    public class SharedConfigLock : IDisposable
    {
        /// <summary>
        /// Static, so every instance shares one mutex, and a mutex must be released by the same
        /// thread that acquired it.
        /// </summary>
        static Mutex _lock = new Mutex();
        public SharedConfigLock()
        {
            _lock.WaitOne();
        }
        public void Dispose()
        {
            _lock.ReleaseMutex();
        }
        public SharedConfig Instance => SharedConfig.Instance();
    }

    public class CompleteProtocolsModel: NotifyPropertyChanged
    {
        private CompleteProtocol _model;
        public CompleteProtocol Model
        {
            get { return _model; }
            set
            {
                _model = value;
                OnNotifyPropertyChanged("Model");
            }
        }
    }

    public class CheckBoxItem
    {
        public string Text { get; set; }
        public override string ToString()
        {
            return Text;
        }
    }
}
