/*
 * Grid component code-behind that receives LinkedIn state and a database context by injection,
 * with no behaviour defined here.
 */
using Norvilio.OmniMarket.LinkedIn.Automation;

using Microsoft.AspNetCore.Components;

using MudBlazor;

using SourceGeneration.Blazor;

namespace Norvilio.OmniMarket.LinkedIn.Components.DataGrid;

public partial class MessageDataGrid : StateComponentBase
{
    [Inject]
    private LinkedInState State { get; set; } = null!;

    [Inject]
    private LinkedInDbContext Database { get; set; } = null!;
}
