/*
 * Runs a one-off upload of the player's collected log through the resolved ClientLogShipper and
 * reports the outcome in a message box owned by the given window. RunAsync awaits ShipNowAsync.
 * Any exception ends in a warning box; otherwise MessageFor maps the report's Status to wording
 * and an icon. AutoSendGet and AutoSendSet read and write the LogShippingEnabled flag in the
 * user-settings section of the configuration. Both swallow every failure, so their callers never
 * see an exception.
 */
using Core;
using Core.Web;
using Domain;
using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Hand_and_foot
{
    //---------------------------------------------------------------
    // Hands the "Send log" menu click to the log shipper and tells
    // the player what happened.
    //---------------------------------------------------------------

    internal static class ClientLogSend
    {
        //===============================================================
        // Ship what's collected since the last successful upload.
        //===============================================================
        public static async Task RunAsync(IWin32Window owner)
        {
            // Declared outside the try so the awaited result can be used after it. The catch
            // always returns, so report is assigned whenever control gets past the try.
            ShipReport report;

            try
            {
                // A failure in resolving the shipper or in the upload itself lands in the catch
                // below, so RunAsync does not throw for either.
                report = await Factory.Resolve<ClientLogShipper>().ShipNowAsync();
            }
            catch (Exception e)
            {
                MessageBox.Show(
                    owner,
                    "Couldn't send the log:\r\n\r\n" + e.Message
                  + "\r\n\r\nYour log is still saved on this computer.",
                    "Send log",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                // Returning here skips MessageFor, so each call shows exactly one box: the warning
                // or the result.
                return;
            }

            //-----------------------------------------------------------
            // Each branch says what actually happened, in language a
            // player would use rather than a stack of status codes.
            //-----------------------------------------------------------
            (string Text, MessageBoxIcon Icon) said = MessageFor(report);

            MessageBox.Show(owner, said.Text, "Send log", MessageBoxButtons.OK, said.Icon);
        }

        //===============================================================
        // Has this computer been asked to keep shipping its own log?
        //===============================================================
        public static bool AutoSendGet()
        {
            try
            {
                // False is passed as the fallback to Get, so a setting that was never written
                // reads as not enabled, the same as a config failure.
                return Factory.Resolve<IConfigProvider>()
                    .ForSection(SettingsKeys.SectionUserSettings)
                    .Get<bool>(SettingsKeys.LogShippingEnabled, false);
            }
            catch
            {
                return false;   // config is down; act as if it were never asked
            }
        }


        public static void AutoSendSet(bool enabled)
        {
            try
            {
                // Resolving, setting the flag and calling FlushAsync all sit inside the try, so
                // any exception they throw is swallowed by the empty catch below.
                ConfigProvider cfg = Factory.Resolve<ConfigProvider>();
                cfg.ForSection(SettingsKeys.SectionUserSettings).Set(SettingsKeys.LogShippingEnabled, enabled);
                cfg.FlushAsync();
            }
            catch
            {
                // A settings form closing must not start yelling.
            }
        }

        //===============================================================
        // Words for each outcome.
        //===============================================================
        private static (string Text, MessageBoxIcon Icon) MessageFor(ShipReport report)
        {
            // Status alone picks the wording. EntriesSent is consulted only for Sent and
            // Unreachable.
            switch (report.Status)
            {
                case ShipStatus.Sent:
                    // The n0 format adds group separators, and the noun is singular only at
                    // exactly 1. For example, 1 gives "1 log line", and 1500 gives "1,500 log
                    // lines" in a culture that uses commas.
                    return (
                        $"Sent {report.EntriesSent:n0} log " +
                        $"{(report.EntriesSent == 1 ? "line" : "lines")} to the server.\r\n\r\n" +
                        "Thank you — that's what lets us see what happened on your screen.",
                        MessageBoxIcon.Information);

                case ShipStatus.NothingToSend:
                    return (
                        "Nothing new to send — the server already has this computer's log up to now.",
                        MessageBoxIcon.Information);

                case ShipStatus.NotSignedIn:
                    return (
                        "Not signed in yet, so there's nowhere to send it.\r\n\r\n" +
                        "Your log is saved on this computer. Try again once you're logged in.",
                        MessageBoxIcon.Information);

                // EntriesSent splits this case. A count of 40 gives "Sent 40 lines, then lost the
                // connection.", while 0 gives the could-not-reach text. The same closing sentence
                // and Warning icon follow either way.
                case ShipStatus.Unreachable:
                    {
                        //---------------------------------------------------
                        // Sent half isn't a failure and shouldn't read like
                        // one.
                        //---------------------------------------------------
                        string how = report.EntriesSent > 0
                            ? $"Sent {report.EntriesSent:n0} lines, then lost the connection.\r\n\r\n"
                            : "Couldn't reach the server.\r\n\r\n";

                        return (
                            how +
                            "Your log is saved on this computer and the rest will go up next time.",
                            MessageBoxIcon.Warning);
                    }

                case ShipStatus.Refused:
                    return (
                        "The server wouldn't accept part of the log, so those lines were skipped.\r\n\r\n" +
                        "Everything else is still saved on this computer. Please mention this if you're reporting a problem.",
                        MessageBoxIcon.Warning);

                case ShipStatus.Busy:
                    return (
                        "The log is already being sent right now. Give it a moment and try again.",
                        MessageBoxIcon.Information);

                // Reached for any Status value not matched above.
                default:
                    return (
                        "Can't send the log just now.\r\n\r\nIt's saved on this computer, so nothing is lost.",
                        MessageBoxIcon.Information);
            }
        }

    }

}
