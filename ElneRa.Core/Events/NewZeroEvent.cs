/*
 * A Prism event whose payload is a nullable double, so subscribers must handle null.
 */
namespace ElneRa.Core.Events
{
    using Prism.Events;
    using System;

    public class NewZeroEvent : PubSubEvent<Nullable<double>>
    {
    }
}
