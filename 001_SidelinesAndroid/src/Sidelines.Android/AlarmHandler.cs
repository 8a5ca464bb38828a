/*
 * Receives the alarm broadcast that AndroidNotificationManager schedules, and turns its title,
 * message and id extras into a visible notification.
 */
using Android.Content;

namespace Sidelines.Android
{
    /// <summary>
    /// Local notifications broadcast receiver
    /// </summary>
    [BroadcastReceiver(Enabled = true, Label = "Local Notifications Broadcast Receiver")]
    public class AlarmHandler : BroadcastReceiver
    {
        /// <summary>
        /// Handle the broadcasted message
        /// </summary>
        /// <param name="context"></param>
        /// <param name="intent"></param>
        public override void OnReceive(Context context, Intent intent)
        {
            if (intent?.Extras == null)
            {
                return;
            }
            // The extras use the same keys as AndroidNotificationManager.TitleKey, MessageKey and
            // IdKey; a missing extra comes back as null.
            var title = intent.GetStringExtra("title");
            var message = intent.GetStringExtra("message");
            var id = intent.GetStringExtra("id");
            AndroidNotificationManager manager = null;
            try
            {
                // If no manager exists yet, the constructor creates the channel and becomes
                // Instance; any exception from showing is swallowed.
                manager = AndroidNotificationManager.Instance ?? new AndroidNotificationManager();
                manager?.Show(title, message, id);
            }
            catch
            {

            }
        }
    }
}
