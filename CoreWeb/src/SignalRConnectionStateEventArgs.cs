/*
 * Carries a SignalR hub connection state to event handlers, with an error that stays null unless
 * the caller passes one.
 */
using Core.Extensions;
using Microsoft.AspNetCore.SignalR.Client;

namespace Core.Web;

public class SignalRConnectionStateEventArgs : EventArgs
{
   public HubConnectionState State { get; }
   public Exception? Error { get; }
   public SignalRConnectionStateEventArgs(HubConnectionState state, Exception? error = null)
   {
      State = state;
      Error = error;
   }
}
