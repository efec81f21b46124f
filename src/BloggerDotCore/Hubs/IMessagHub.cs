/*
 * Declares callbacks that deliver messages with an error text and report an operation's outcome.
 */
using LordetixTechnologies.BloggerDotCore;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BloggerDotCore.Hubs
{
    public interface IMessagHub
    {
        Task Messages(IEnumerable<ViewMessage> messages, string error);

        Task Result(bool isDone, string error);
    }
}
