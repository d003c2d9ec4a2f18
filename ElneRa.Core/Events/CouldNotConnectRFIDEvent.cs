/*
 * Prism event carrying the Exception from a failed RFID connection attempt.
 */
using Prism.Events;
using System;

namespace ElneRa.Core.Events
{
    public class CouldNotConnectRFIDEvent : PubSubEvent<Exception>
    {
    }
}
