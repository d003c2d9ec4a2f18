/*
 * A Prism event whose payload is a pair of double values.
 */
namespace ElneRa.Core.Events
{

    using System;
    using Prism.Events;

    public class AdjustCalzeroEvent : PubSubEvent<Tuple<double, double>>
    {
    }
}
