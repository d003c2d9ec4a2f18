/*
 * Prism event carrying the Identity of the authenticated user.
 */
using ElneRa.Core.Models;
using Prism.Events;

namespace ElneRa.Core.Events
{
    public class UserAuthenticatedEvent : PubSubEvent<Identity> { }
}
