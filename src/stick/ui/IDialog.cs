using UnityEngine;

namespace stick.ui
{
    /// <summary>
    /// Interface implements common functions all Dialog UI have.
    /// Here only implement event passing.
    /// </summary>
    public abstract class IDialog:MonoBehaviour
    {
        /// <summary>
        /// Listeners are added and removed individually; subclasses can drop them all with
        /// clearEvent.
        /// </summary>
        private event DialogAction dialog_event;
        public void addDialogListener(DialogAction action)
        {
            dialog_event += action;
        }
        public void removeDialogListener(DialogAction action)
        {
            dialog_event -= action;
        }
        protected void clearEvent()
        {
            dialog_event = null;
        }
        /// <summary>
        /// Does nothing when no listener is registered.
        /// </summary>
        protected void distributeEvent(EDialogEvent msg)
        {
            if (this.dialog_event != null)
            {
                this.dialog_event(msg);
            }
        }
        /// <summary>
        /// close the dialog to hide itself
        /// </summary>
        public abstract void closeDialog();
    }
}
