namespace LanriTo.Pushover {
    using System;
    using System.Net;
    using System.Collections.Specialized;

    /// <summary>
    /// Push notification priority
    /// </summary>
    public enum Priority
    {
        /// <summary>
        /// The numbers in this enum are not the values sent to the service. _get_priority_int maps
        /// them, so Emergency (3) is sent as 2 and Low (1) is sent as -1. Do not cast a Priority to
        /// int for the request.
        /// </summary>
        Emergency = 3,
        High = 2,
        Low = 1,
        Normal = 0
    }

    /// <summary>
    /// Notification sound. Pushover outputs the 'pushover' sound by default
    /// </summary>
    public enum PushoverSound
    {
        /// <summary>
        /// These enum numbers are only used for switching. _get_sound turns each one into the name
        /// that is actually sent, so the numbers can be reordered without changing the request.
        /// </summary>
        Alien = 16,
        Bike = 1,
        Bugle = 2,
        CashRegister = 3,
        Classical = 4,
        Climb = 17,
        Cosmic = 5,
        Echo = 19,
        Falling = 6,
        Gamelan = 7,
        Incoming = 8,
        Intermission = 9,
        Magic = 10,
        Mechanical = 11,
        None = 21,
        Persistent = 18,
        PianoBar = 12,
        Pushover = 0,
        Siren = 13,
        SpaceAlarm = 14,
        TugBoat = 15,
        UpDown = 20
    }

    /// <summary>
    /// Class containing static methods required for sending pushover push notifications
    /// </summary>
    public class Pushover {

        /// <summary>
        /// Address of the Pushover message API that every SendNotification call posts to
        /// </summary>
        public static string ApiUrl = "https://api.pushover.net/1/messages.json";

        /// <summary>
        /// Sends a Pushover push notification
        /// </summary>
        /// <param name="appToken">Appication token</param>
        /// <param name="userKey">User/Group key</param>
        /// <param name="title">Notification title</param>
        /// <param name="message">Notification body text</param>
        /// <param name="pri">Message priority</param>
        /// <param name="sound">Notification sound</param>
        public static bool SendNotification(string appToken, string userKey, string title, string message, Priority pri, PushoverSound sound, out Exception except) {

            // The out parameter is set first so it has a value on every return path. It stays null
            // on success.
            except = null;

            // A null message throws here, because this call is outside the try block. So a null
            // message throws instead of returning false.
            string truncMsg = _trunc_msg(message);
            string snd = _get_sound(sound);
            // The mapped value is what gets posted. For example, Priority.High is sent as "1".
            int priVal = _get_priority_int(pri);

            // NameValueCollection.Add keeps duplicate keys, so each field must be added only once
            // here.
            NameValueCollection values = new NameValueCollection {
                {"token", appToken},       // The Application token
                {"user", userKey},          // The User/Group key
                {"message", truncMsg},           // Your message
                {"title", title},           // Your title
                {"sound", snd},                // The notification sound
                {"priority", priVal.ToString()}   // Message priority
            };

            // If the message is an emeergency message, the message needs to be retried until it is acknowledged.
            if (pri == Priority.Emergency) {
                // The service resends an emergency message every 30 seconds until it is
                // acknowledged.
                values.Add("retry", "30");
                // Resending stops after 10800 seconds (3 hours). At one resend every 30 seconds,
                // that is at most 360 resends.
                values.Add("expire", "10800");
            }

            // Any failure from the upload, such as a network error or an HTTP error status, is
            // caught and returned through except instead of being thrown.
            try {
                using (var client = new WebClient()) {
                    // Only the request outcome is checked. The response body is ignored.
                    client.UploadValues(ApiUrl, values);
                }
            } catch (Exception e) {
                except = e;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends a Pushover push notification
        /// </summary>
        /// <param name="appToken">Appication token</param>
        /// <param name="userKey">User/Group key</param>
        /// <param name="title">Notification title</param>
        /// <param name="message">Notification body text</param>
        /// <param name="pri">Message priority</param>
        public static void SendNotification(string appToken, string userKey, string title, string message, Priority pri, out Exception except) {

            // This overload returns nothing and has no try block. Exceptions from truncation or
            // the upload reach the caller, and except always ends as null.
            except = null;

            string truncMsg = _trunc_msg(message);
            int priVal = _get_priority_int(pri);

            NameValueCollection values = new NameValueCollection {
                {"token", appToken},       // The Application token
                {"user", userKey},          // The User/Group key
                {"message", truncMsg},           // Your message
                {"title", title},           // Your title
                {"priority", priVal.ToString()}   // Message priority
            };

            // If the message is an emeergency message, the message needs to be retried until it is acknowledged.
            if (pri == Priority.Emergency) {
                // These are the same 30-second retry and 10800-second expiry used by the overload
                // that takes a sound.
                values.Add("retry", "30");
                values.Add("expire", "10800");
            }

            // No sound field is sent, so the service uses its default sound.
            using (var client = new WebClient()) {
                client.UploadValues(ApiUrl, values);
            }
        }

        /// <summary>
        /// Sends a Pushover push notification with pushover default alert sound
        /// </summary>
        /// <param name="appToken">Appication token</param>
        /// <param name="userKey">User/Group key</param>
        /// <param name="message">Notification body text</param>
        public static bool SendNotification(string appToken, string userKey, string message, out Exception except) {

            except = null;

            // No title, priority or sound is sent, so the service applies its own defaults for
            // each.
            string truncMsg = _trunc_msg(message);


            // Only the three required fields are sent.
            NameValueCollection values = new NameValueCollection {
                {"token", appToken},       // The Application token
                {"user", userKey},          // The User/Group key
                {"message", truncMsg}           // Your message
            };

            try {
                using (var client = new WebClient()) {
                    client.UploadValues(ApiUrl, values);
                }
            } catch (Exception e) {
                except = e;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends a Pushover push notification with the given alert sound
        /// </summary>
        /// <param name="appToken">Appication token</param>
        /// <param name="userKey">User/Group key</param>
        /// <param name="message">Notification body text</param>
        /// <param name="sound">Notification sound</param>
        public static bool SendNotification(string appToken, string userKey, string message, PushoverSound sound, out Exception except) {

            except = null;

            string truncMsg = _trunc_msg(message);
            string snd = _get_sound(sound);

            // No title or priority is sent, so the service uses its defaults for those.
            NameValueCollection values = new NameValueCollection {
                {"token", appToken},       // The Application token
                {"user", userKey},          // The User/Group key
                {"message", truncMsg},           // Your message
                {"sound", snd}                 // The notification sound
            };

            try {
                using (var client = new WebClient()) {
                    client.UploadValues(ApiUrl, values);
                }
            } catch (Exception e) {
                except = e;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends a Pushover push notification with normal priority & pushover alert sound
        /// </summary>
        /// <param name="appToken">Appication token</param>
        /// <param name="userKey">User/Group key</param>
        /// <param name="message">Notification body text</param>
        /// <param name="title">Notification title</param>
        public static bool SendNotification(string appToken, string userKey, string title, string message, out Exception except) {

            except = null;

            string truncMsg = _trunc_msg(message); 
            
            // No priority field is sent, so the message goes at the service's default (normal)
            // priority with the default sound.
            NameValueCollection values = new NameValueCollection {
                {"token", appToken},       // The Application token
                {"user", userKey},          // The User/Group key
                {"message", truncMsg},           // Your message
                {"title", title}           // Your title
            };

            try {
                using (var client = new WebClient()) {
                    client.UploadValues(ApiUrl, values);
                }
            } catch (Exception e) {
                except = e;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends a Pushover push notification
        /// </summary>
        /// <param name="appToken">Appication token</param>
        /// <param name="userKey">User/Group key</param>
        /// <param name="title">Notification title</param>
        /// <param name="message">Notification body text</param>
        /// <param name="sound">Notification sound</param>
        public static bool SendNotification(string appToken, string userKey, string title, string message, PushoverSound sound, out Exception except) {

            except = null;

            string truncMsg = _trunc_msg(message);
            string snd = _get_sound(sound);

            // No priority is sent, so this overload never adds the emergency retry fields.
            NameValueCollection values = new NameValueCollection {
                {"token", appToken},       // The Application token
                {"user", userKey},          // The User/Group key
                {"message", truncMsg},           // Your message
                {"title", title},           // Your title
                {"sound", snd}                 // The notification sound
            };

            try {
                using (var client = new WebClient()) {
                    client.UploadValues(ApiUrl, values);
                }
            } catch (Exception e) {
                except = e;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Truncates the given message to the allowed limited, if necessary
        /// </summary>
        private static string _trunc_msg(string message)
        {
            // The limit counts UTF-16 characters, not bytes. A 600-character message keeps its
            // first 512 characters, and a message of 512 characters or fewer is returned
            // unchanged.
            if (message.Length > 512)
                return  message.Substring(0, 512);

            return message;
        }


        /// <summary>
        /// returns a string represnetation of the given notfication sound
        /// </summary>
        private static string _get_sound(PushoverSound sound) {
            // The returned strings are the sound names posted to the service. Changing one changes
            // the sound requested.
            switch (sound) {
                case PushoverSound.Alien: return "alien";
                case PushoverSound.Bike: return "bike";
                case PushoverSound.Bugle: return "bugle";
                case PushoverSound.CashRegister: return "cashregister";
                case PushoverSound.Classical: return "classical";
                case PushoverSound.Climb: return "climb";
                case PushoverSound.Cosmic: return "cosmic";
                case PushoverSound.Echo: return "echo";
                case PushoverSound.Falling: return "falling";
                case PushoverSound.Gamelan: return "gamelan";
                case PushoverSound.Incoming: return "incoming";
                case PushoverSound.Intermission: return "intermission";
                case PushoverSound.Magic: return "magic";
                case PushoverSound.Mechanical: return "mechanical";
                case PushoverSound.None: return "none";
                case PushoverSound.Persistent: return "persistent";
                case PushoverSound.PianoBar: return "pianobar";
                case PushoverSound.Siren: return "siren";
                case PushoverSound.SpaceAlarm: return "spacealarm";
                case PushoverSound.TugBoat: return "tugboat";
                case PushoverSound.UpDown: return "updown";
                // Values outside the defined enum members, such as a cast integer, fall back to
                // "pushover".
                case PushoverSound.Pushover:
                default:
                    return "pushover";
            }
        }

        /// <summary>
        /// returns an int represnetation of the given notfication priority
        /// </summary>
        private static int _get_priority_int(Priority pri) {
            // The service's wire priorities run from -1 to 2.
            switch (pri) {
                case Priority.Emergency: return 2;
                case Priority.High: return 1;
                case Priority.Low: return -1;
                // Undefined Priority values are sent as normal priority (0), so they never trigger
                // the emergency fields' meaning on the service side.
                case Priority.Normal:
                default:
                    return 0;
            }
        }
    }
}
