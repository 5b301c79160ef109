/*
 * Code-behind for a Blazor component that lists aggregation accounts, filtered by a chosen app and
 * a search keyword and sorted newest first. On init it registers a callback on the state's
 * Accounts list; each time that callback runs, it stores the list in Browsers and calls Load to
 * rebuild Items. Add and the Remove overloads hide the main window's embedded browser pane while a
 * dialog is open and show it again afterwards. They then hand import or remove commands to
 * DispatchAction.
 */
using Norvilio.OmniMarket.Aggregation.Actions;
using Norvilio.OmniMarket.Aggregation.Components.Dialogs;
using Norvilio.OmniMarket.Aggregation.Services;
using Norvilio.OmniMarket.States;
using Norvilio.OmniMarket.Windows;
using Lantern;
using Lantern.AsService;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using MudBlazor.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SourceGeneration.Blazor.State;
using SourceGeneration.ChangeTracking;
using SourceGeneration.ActionDispatcher;
using Norvilio.Automation;

namespace Norvilio.OmniMarket.Aggregation.Components.Shared
{
    public partial class BrowserListView
    {
        [Inject]
        private ILanternApp App { get; set; } = default!;

        [Inject]
        IDialogService DialogService { get; set; } = default!;

        [Inject]
        AggregationBrowserFactory Factory { get; set; } = default!;

        [Inject]
        AppState AppState { get; set; } = default!;

        [Inject]
        AggregationState State { get; set; } = default!;

        [Parameter]
        public string? Style { get; set; }

        [Parameter]
        public string? Class { get; set; }

        [Parameter]
        public EventCallback<string> SelectedItemChanged { get; set; }

        [Parameter]
        public string? SelectedItem { get; set; }

        /// <summary>
        /// Browsers is the full list taken from the state, and Items is the filtered, sorted copy
        /// that Load rebuilds from it.
        /// </summary>
        ChangeTrackingList<AggregationAccount> Browsers = new();

        List<AggregationAccount> Items = new();

        string SearchKeyword = string.Empty;

        List<string> Apps = ["tiktok", "facebook", "instagram", "whatsapp", "telegram", "x"];
        /// <summary>
        /// A null value means no app filter is applied.
        /// </summary>
        string? SelectedApp;

        bool IsSelected(string? app) => SelectedApp == app;

        /// <summary>
        /// Load runs only when the app actually changes, so choosing the current app again does
        /// nothing. Passing null clears the filter.
        /// </summary>
        void SelectApp(string? app, bool selected)
        {
            if (SelectedApp != app)
            {
                SelectedApp = app;
                Load();
            }
        }

        void Select(string id)
        {
            // The local value is set before the callback is raised, so this component reflects the
            // choice even before the parent binds it back.
            SelectedItem = id;
            SelectedItemChanged.InvokeAsync(id);
        }

        async Task Add(string app)
        {
            // The pane is shown again in the finally block, so it returns even if the dialog or
            // the dispatch throws.
            await ((EmbedBlazorWindow)App.MainWindow).Browsers.Hide();

            try
            {
                var users = await Factory.ShowBrowserSelectDialog(app);
                // A null result means no accounts were chosen, and nothing is dispatched.
                if (users != null)
                    DispatchAction(new BrowserImportCommand(app, users));
            }
            finally
            {
                await ((EmbedBlazorWindow)App.MainWindow).Browsers.Show();
            }
        }
        async Task Remove(string id, string displayName)
        {
            await ((EmbedBlazorWindow)App.MainWindow).Browsers.Hide();

            try
            {
                // The result is a nullable bool, and only an explicit true removes the single id.
                if (await DialogService.ShowMessageBox("删除账号", $"将要从社媒聚合中删除账号 {displayName}，请确认", "确定", "取消") == true)
                    DispatchAction(new BrowserRemoveCommand([id]));
            }
            finally
            {
                await ((EmbedBlazorWindow)App.MainWindow).Browsers.Show();
            }
        }
        async Task Remove()
        {
            await ((EmbedBlazorWindow)App.MainWindow).Browsers.Hide();

            try
            {
                // The selector dialog receives every account in the state, and its result is
                // awaited before anything is removed.
                var result = await (await DialogService.ShowAsync<BrowserSelectorDialog>("批量删除", new DialogParameters<BrowserSelectorDialog>
                {
                    { x => x.Accounts, State.Accounts }
                }, new DialogOptions { MaxWidth = MaxWidth.Medium })).Result;

                // Nothing is removed if the dialog was canceled or its data is not a HashSet of
                // accounts.
                if (result != null && result.Canceled == false && result.Data.As<HashSet<AggregationAccount>>() is { } accounts)
                    DispatchAction(new BrowserRemoveCommand(accounts.Select(x => x.Id).ToList()));
            }
            finally
            {
                await ((EmbedBlazorWindow)App.MainWindow).Browsers.Show();
            }
        }

        async Task SetProxy(AggregationAccount account, int proxyId)
        {
            // The browser for this account is set up again only when the proxy change reports
            // success.
            if (await Factory.SetProxyAsync(account.App, account.BrowserId, proxyId))
            {
                await ((EmbedBlazorWindow)App.MainWindow).Browsers.ResetupAsync(account.Id);
            }
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            Watch(State, x => x.Accounts, x =>
            {
                Browsers = x;
                Load();
            }, ChangeTrackingScope.Always);
        }

        void Load()
        {
            IEnumerable<AggregationAccount> accounts = Browsers;
            if (SelectedApp != null)
                accounts = accounts.Where(x => x.App == SelectedApp);
            // The keyword is trimmed and matched case-insensitively against UserName, Alias or
            // NickName, and null fields never match. For example, " bob " matches the alias
            // "BobShop".
            if (!string.IsNullOrWhiteSpace(SearchKeyword))
            {
                string keyword = SearchKeyword.Trim();
                accounts = accounts.Where(x => x.UserName?.Contains(keyword, StringComparison.OrdinalIgnoreCase) == true || x.Alias?.Contains(keyword, StringComparison.OrdinalIgnoreCase) == true || x.NickName?.Contains(keyword, StringComparison.OrdinalIgnoreCase) == true);
            }
            // ToList takes a snapshot, so Items stays the same until the next Load, even if
            // Browsers changes.
            Items = accounts.OrderByDescending(x => x.WhenCreated).ToList();
        }
    }
}
