using Norvilio.OmniMarket.LinkedIn.Actions;
using Norvilio.OmniMarket.LinkedIn.Components;
using Norvilio.OmniMarket.LinkedIn.Components.Dialogs;
using Microsoft.EntityFrameworkCore;
using SixLabors.ImageSharp;
using System.Text.Json;

namespace Norvilio.OmniMarket.LinkedIn.Components
{
    /// <summary>
    /// Holds imports shared by this folder's components; Execute does nothing.
    /// </summary>
    public class _Imports
    {
        protected void Execute()
        {
        }
    }
}
