using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Norvilio.OmniMarket.AI.Components.Shared;
using Norvilio.OmniMarket.AI.Services;

namespace Norvilio.OmniMarket.AI.Components;

[Authorize]
[Layout(typeof(AILayout))]
[Route("/ai")]
public partial class ChatPage
{
}
