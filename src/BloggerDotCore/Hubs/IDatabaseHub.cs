/*
 * Declares two callbacks: one carries an operation Result, the other a Reader.
 */
using LordetixTechnologies.BloggerDotCore;
using System.Threading.Tasks;

namespace BloggerDotCore.Hubs
{
    public interface IDatabaseHub
    {
        /// <summary>
        /// Task operation result
        /// </summary>
        /// <param name="result">Result</param>
        Task Result(Result result);
        
        Task Reader(Reader reader);
    }
}
