/*
 * Binds one request of the request list to the UI. Its change-notifying properties raise
 * PropertyChanged only when a value really changes. Setting Status also drives the cancel flag and
 * the progress fields, so each status change updates everything that depends on it. SeqId,
 * RequestUIName, Timeout and ReturnAttach are plain auto-properties that raise no notifications,
 * so later changes to them are not pushed to bindings.
 */
using System.ComponentModel;
using System.Windows;
using Installer.Properties;

namespace Installer
{
    /// <summary>
    /// UI rewrap for UninstRequest, refresh when RequestUI change and must be bound to control which use RequestUI as multibinding.
    /// </summary>
    public class RequestUI : INotifyPropertyChanged
    {
        /// <summary>
        /// Must implement this property when data support binding. 
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// on PropertyChanged
        /// </summary>
        /// <param name="e"></param>
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // When no binding has subscribed, the event is null and the notification is dropped.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        /// <summary>
        /// Plain storage for a result; assigning it raises no PropertyChanged.
        /// </summary>
        public RequestResult ReturnAttach { get; set; }

        /// <summary>
        /// Backing fields start at their defaults: a null message, a false cancel flag, and
        /// Visibility.Visible, which is the enum's zero value.
        /// </summary>
        private string requestMessage_priv;
        private RequestStatus status_priv;
        private int progressStep_priv;
        private bool isIndeterminateProgress_priv;
        private Visibility visibilityProgress_priv;
        private bool isCancelEnable_priv;

        /// <summary>
        /// SeqId, like the other auto-properties, is meant to be set once when the item is built.
        /// </summary>
        public int SeqId { get; set; }
        public string RequestMessage
        {
            get
            {
                return requestMessage_priv;
            }

            set
            {
                if (requestMessage_priv != value)
                {
                    requestMessage_priv = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("RequestMessage"));
                }
            }

        }

        public RequestStatus Status
        {
            get
            {
                return status_priv;
            }

            set
            {
                // Re-assigning the current status does nothing, so the dependent properties below
                // are left alone.
                if (status_priv != value)
                {
                    status_priv = value;
                    // Cancel is enabled only while Running; every other status, including
                    // Canceling, turns it off.
                    if (value == RequestStatus.Running)
                        IsCancelEnable = true;
                    else
                        IsCancelEnable = false;

                    // The final statuses Completed, Failed, Canceled and Warning fill the bar: it
                    // becomes determinate with 100 of 100 steps and stays visible. Pending,
                    // Running, Canceling and Skip leave the progress fields as they were.
                    switch (value)
                    {
                        case RequestStatus.Completed:
                        case RequestStatus.Failed:
                        case RequestStatus.Canceled:
                        case RequestStatus.Warning:
                            IsIndeterminateProgress = false;
                            TotalProgressSteps = 100;
                            ProgressStep = 100;
                            VisibilityProgress = Visibility.Visible;
                            break;
                        default:
                            break;
                    }
                    // The Status notification is raised last, after each dependent property has
                    // already raised its own change.
                    OnPropertyChanged(new PropertyChangedEventArgs("Status"));
                }
            }

        }
        /// <summary>
        /// The name is given when the item is built and is never refreshed through notifications.
        /// </summary>
        public string RequestUIName { get; set; }

        public int Timeout { get; set; }

        public int ProgressStep
        {
            get
            {
                return progressStep_priv;
            }

            set
            {
                if (progressStep_priv != value)
                {
                    progressStep_priv = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("ProgressStep"));
                }
            }

        }

        /// <summary>
        /// The total starts at 100, so a ProgressStep between 0 and 100 reads directly as a
        /// percentage.
        /// </summary>
        private int totalProgressSteps_priv = 100;

        public int TotalProgressSteps
        {
            get
            {
                return totalProgressSteps_priv;
            }

            set
            {
                if (totalProgressSteps_priv != value)
                {
                    totalProgressSteps_priv = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("TotalProgressSteps"));
                }
            }

        }

        /// <summary>
        /// The text starts empty rather than null, so a binding shows blank text until progress
        /// information arrives.
        /// </summary>
        private string progressInfo_priv = string.Empty;

        public string ProgressInfo
        {
            get
            {
                return progressInfo_priv;
            }

            set
            {
                if (progressInfo_priv != value)
                {
                    progressInfo_priv = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("ProgressInfo"));
                }
            }

        }

        public bool IsIndeterminateProgress
        {
            get
            {
                return isIndeterminateProgress_priv;
            }

            set
            {
                if (isIndeterminateProgress_priv != value)
                {
                    isIndeterminateProgress_priv = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("IsIndeterminateProgress"));
                }
            }

        }

        public Visibility VisibilityProgress
        {
            get
            {
                return visibilityProgress_priv;
            }

            set
            {
                if (visibilityProgress_priv != value)
                {
                    visibilityProgress_priv = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("VisibilityProgress"));
                }
            }

        }

        public bool IsCancelEnable
        {
            get
            {
                return isCancelEnable_priv;
            }

            set
            {
                if (isCancelEnable_priv != value)
                {
                    isCancelEnable_priv = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("IsCancelEnable"));
                }
            }

        }

    }
}
