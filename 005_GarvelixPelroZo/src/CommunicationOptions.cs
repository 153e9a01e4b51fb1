using System.Collections.Generic;
using Garvelix.Aviation.Managers;

namespace Garvelix.PelroZo
{
    /// <summary>
    /// Internet use and the set of reasons for being offline. The app counts as temporarily offline
    /// while at least one reason is recorded.
    /// </summary>
    public class CommunicationOptions : BufferedOptions
    {
        #region Constructors
        public CommunicationOptions()
        {
            // The "setup" reason is present from construction, so the app starts offline until
            // some caller clears that same string.
            offlineReasons = new HashSet<string>();
            offlineReasons.Add( "setup" );
        }
        #endregion

        #region Domain specific options (possibly on more than one page) - data declarations
        private bool useInternetWhileFlying;
        private HashSet<string> offlineReasons;

        public bool UseInternetWhileFlying
        {
            get => useInternetWhileFlying; 
            set
            {
                if ( value != useInternetWhileFlying )
                {
                    useInternetWhileFlying = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The user's choice of where the app may go online: Offline keeps the "user" offline
        /// reason; otherwise OnlineEverywhere is UseInternetWhileFlying and OnlinePlanning is not.
        /// </summary>
        public OfflineModeSetting OfflineModeSetting
        {
            get
            {
                if ( offlineReasons.Contains( "user" ) )
                {
                    return OfflineModeSetting.Offline;
                }
                return UseInternetWhileFlying ? OfflineModeSetting.OnlineEverywhere : OfflineModeSetting.OnlinePlanning;
            }
            set
            {
                if ( value == OfflineModeSetting.Offline )
                {
                    SetOfflineReason( "user" );
                }
                else
                {
                    ClearOfflineReason( "user" );
                    UseInternetWhileFlying = value == OfflineModeSetting.OnlineEverywhere;
                }
            }
        }

        /// <summary>
        /// Raises a notification without changing state, so listeners can re-evaluate after a
        /// change that this class cannot see.
        /// </summary>
        public void TriggerChange()
        {
            NotifyPropertyChanged();
        }

        /// <summary>
        /// Reasons form a set, so adding one twice has no extra effect, and one call to
        /// ClearOfflineReason removes it. Notification fires only when the overall offline state
        /// flips, for example when the first reason is added to an empty set.
        /// </summary>
        public void SetOfflineReason( string reason )
        {
            var initialValue = TemporarilyOffline;
            offlineReasons.Add( reason );
            if ( TemporarilyOffline != initialValue )
            {
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Clearing a reason that is not present does nothing. Notification fires only when the
        /// last reason is removed.
        /// </summary>
        public void ClearOfflineReason( string reason )
        {
            var initialValue = TemporarilyOffline;
            offlineReasons.Remove( reason );
            if ( TemporarilyOffline != initialValue )
            {
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Internal, so code outside this assembly only learns of offline changes through the
        /// notifications.
        /// </summary>
        internal bool TemporarilyOffline => offlineReasons.Count != 0;
        #endregion
    }
}
