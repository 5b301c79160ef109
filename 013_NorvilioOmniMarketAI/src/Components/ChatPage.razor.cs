using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Norvilio.OmniMarket.AI.Components.Extensions;
using Norvilio.OmniMarket.AI.Components.Shared;
using Norvilio.OmniMarket.AI.Services;
using Norvilio.OmniMarket.Core.Components.Dialog;
using Norvilio.OmniMarket.Core.Services;
using Norvilio.OmniMarket.Core.Services.Extensions;

namespace Norvilio.OmniMarket.AI.Components;

[Authorize]
[Layout(typeof(AILayout))]
[Route("/ai")]
public partial class ChatPage
{
}
