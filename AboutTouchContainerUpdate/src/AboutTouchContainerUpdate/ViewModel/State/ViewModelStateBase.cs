/*
 * Base for the update flow's states. Each state exposes bindable display properties and produces
 * the next state through MoveNext. ShowOkButton is false unless a subclass overrides it.
 */
using System;
using System.Threading.Tasks;

namespace AboutTouchContainerUpdate.ViewModel.State
{
    public abstract class ViewModelStateBase : Bindable
    {
        public abstract Task<ViewModelStateBase> MoveNext( RunUpdateContext context );

        public virtual bool ShowOkButton => false;

        private bool _showHyperlink;
        public bool ShowHyperlink
        {
            get { return _showHyperlink; }
            set
            {
                _showHyperlink = value;
                // Unlike the other setters, this one raises PropertyChanged on every assignment,
                // even when the value is unchanged.
                OnPropertyChanged( "ShowHyperlink" );
            }
        }

        private string _message;
        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                // Object.Equals compares strings by value and handles null, so setting the same
                // text or null twice raises no second notification.
                if( Object.Equals( _message, value ) == false )
                {
                    _message = value;
                    OnPropertyChanged( "Message" );
                }
            }
        }

        private bool showLoadingIcon;
        public bool ShowLoadingIcon
        {
            get { return showLoadingIcon; }
            set
            {
                if(showLoadingIcon != value)
                {
                    showLoadingIcon = value;
                    OnPropertyChanged( "ShowLoadingIcon" );
                }
            }
        }

    }
}
