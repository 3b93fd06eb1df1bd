// Sends one notification: Send <api url> <app token> <user key> <title> <message>
using System;
using LanriTo.Pushover;

Pushover.ApiUrl = args[0];
bool sent = Pushover.SendNotification(args[1], args[2], args[3], args[4], Priority.High, PushoverSound.Siren, out Exception except);
Console.WriteLine(sent ? "Sent" : "Not sent: " + except.Message);
