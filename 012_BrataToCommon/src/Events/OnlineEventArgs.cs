/*
 * Event data carrying an expiration time, an online flag and a connect callback; none of the three
 * is checked, so ConnectAction may be null.
 */
using System;

namespace BrataTo.Common.Events
{
    public sealed class OnlineEventArgs : EventArgs
    {
        public DateTime ExpirationTime { get; }
        public bool IsOnline { get; }

        public Action ConnectAction { get; }

        public OnlineEventArgs(DateTime expirationDateTime, bool isOnline, Action connectAction)
        {
            ExpirationTime = expirationDateTime;
            IsOnline = isOnline;
            ConnectAction = connectAction;
        }
    }
}
