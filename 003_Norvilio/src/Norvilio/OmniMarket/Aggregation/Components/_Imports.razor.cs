using Microsoft.Extensions.DependencyInjection;
using System.Net.Http;

namespace Norvilio.OmniMarket.Aggregation.Components
{
    public class _Imports
    {
        protected void Execute()
        {
        }
    }
}
