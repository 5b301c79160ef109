using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Norvilio.Automation;
using Norvilio.OmniMarket.Automation;
using Norvilio.OmniMarket.Stores;
using Lantern;
using Lantern.AsService;
using Geolocation;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Norvilio.OmniMarket.Google.Automation
{
    public abstract class GoogleMapBrowserTask<TAccount, TDbContext> : AutomaTask<TAccount, TDbContext>
        where TAccount : AutomaAccount
        where TDbContext : AutomaDbContext<TAccount>
    {
        public int IntervalSeconds { get; set; } = 1;

        private BrowserSimulator _browser;
        private NorvilioUIOptions _options;
        private readonly List<string> _queries = new();
        protected abstract string PoolKey { get; }

        protected IBrowserSimulatorPool Pool { get; private set; }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            _options = Services.GetRequiredService<NorvilioUIOptions>();
            Pool = Services.GetRequiredKeyedService<IBrowserSimulatorPool>(PoolKey);
        }

        protected async Task SearchAsync(string location, string keyword, double scope)
        {
            if (string.IsNullOrWhiteSpace(location)) return;
            if (string.IsNullOrWhiteSpace(keyword)) return;

            string query = $"https://www.google.com/maps/place/{WebUtility.UrlEncode(location)}";

            _browser = await Pool.RentAsync(Cancellation);

            if (_options.Debug)
            {
                _browser.Window.Show();
            }

            try
            {
                await _browser.GotoAsync(query, new LoadOptions
                {
                    WaitUntil = WaitUntilState.Load,
                    CancellationToken = Cancellation
                });

                await Task.Delay(1000, Cancellation);

                await EnsureConsentPassedAsync(_browser);

                Coordinate coordinate = await GetCoordinateAsync(_browser);

                if (coordinate.Latitude == 0.0 && coordinate.Longitude == 0.0) return;

                var coordinates = GeolocationCalculator.Slicing(coordinate.Latitude, coordinate.Longitude, scope).ToList();

                await QueryLocationAsync(location, keyword, new GeoCoordinate(coordinate.Latitude, coordinate.Longitude, 13));
                foreach (var item in coordinates)
                {
                    if (Cancellation.IsCancellationRequested) break;

                    try
                    {
                        await QueryLocationAsync(location, keyword, item);
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (Exception e)
                    {
                        Logger.LogWarning(e, "查询区域时发生异常");
                    }
                }
            }
            finally
            {
                if (!_options.Debug)
                {
                    _browser.Window.Close();
                }
                _browser = null;
            }
        }

        private async Task EnsureConsentPassedAsync(BrowserSimulator browser)
        {
            // 确保通过同意页面
            var url = await browser.UrlAsync();
            if (url.StartsWith("https://consent.google.com/"))
            {
                await browser.ClickAsync("form button[jsname=b3VHJd]");
                await browser.WaitForSourceAsync("https://www.google.com/maps/**", TimeSpan.FromSeconds(15), Cancellation);
            }
        }

        private async Task<Coordinate> GetCoordinateAsync(BrowserSimulator browser)
        {
            for (int i = 0; i < 6; i++)
            {
                if (Cancellation.IsCancellationRequested) break;

                var url = await browser.UrlAsync();
                var urlDecode = WebUtility.UrlDecode(url);
                if (TryGetLatLonFromUrl(urlDecode, out var lat, out var lon))
                {
                    return new Coordinate(lat, lon);
                }
                await Task.Delay(1000, Cancellation);
            }

            return default;
        }
        public readonly struct GeoCoordinate
        {
            public readonly double Latitude;
            public readonly double Longitude;
            public readonly double Deep;

            public GeoCoordinate(double latitude, double longitude, double deep)
            {
                Latitude = latitude;
                Longitude = longitude;
                Deep = deep;
            }
        }

        private async Task<int> QueryLocationAsync(string location, string keyword, GeoCoordinate geolocation)
        {
            var geoUrl = string.Create(CultureInfo.InvariantCulture, $"https://www.google.com/maps/search/{WebUtility.UrlEncode(keyword)}/@{geolocation.Latitude},{geolocation.Longitude},{geolocation.Deep}z/");

            await _browser.GotoAsync(geoUrl, new LoadOptions
            {
                WaitUntil = WaitUntilState.Load,
                CancellationToken = Cancellation
            });

            await Task.Delay(1000, Cancellation);

            var url = await _browser.UrlAsync();
            if (!url.StartsWith("https://www.google.com/maps/search/"))
            {
                return 0;
            }

            // 等待页面加载，确保搜索结果出现
            await _browser.WaitForSelectorAsync("div.m6QErb.DxyBCb.kA9KIf.dS8AEf.ecceSd", new WaitForSelectorOptions
            {
                CancellationToken = Cancellation,
                Timeout = TimeSpan.FromSeconds(10)
            });

            // 勾选复选框（如果未勾选）
            var checkBox = await _browser.IsVisibleAsync("button.D6NGZc[role=checkbox][aria-checked=false]");
            if (checkBox)
            {
                await _browser.ClickAsync("button.D6NGZc[role=checkbox][aria-checked=false]");
                await _browser.WaitForSelectorAsync("button[jsaction*='ZoomIn'], #widget-zoom-in", new WaitForSelectorOptions
                {
                    CancellationToken = Cancellation,
                    Timeout = TimeSpan.FromSeconds(15)
                });
                // 点击放大按钮
                await _browser.ClickAsync("button[jsaction*='ZoomIn'], #widget-zoom-in");

                await Task.Delay(1000, Cancellation);

                await _browser.RunAndWaitForResponseAsync(async () =>
                {
                    await _browser.ClickAsync("button[jsaction*='ZoomOut'], #widget-zoom-out");
                }, response => response.Request.Url.StartsWith("https://www.google.com/search"), new WaitForResponseOptions
                {
                    CancellationToken = Cancellation,
                    Timeout = TimeSpan.FromSeconds(10)
                });
            }

            await Task.Delay(1000, Cancellation);
            return await QueryShopListAsync(location, keyword);
        }

        /// <summary>
        /// 店铺列表信息
        /// </summary>
        /// <param name="location">地址</param>
        /// <param name="keyword">商铺</param>
        private async Task<int> QueryShopListAsync(string location, string keyword)
        {
            int fromIndex = 0;
            int index = 0;
            string[] urls = null;
            while (!Cancellation.IsCancellationRequested)
            {
                urls = await _browser.EvaluateAsync<string[]>("Array.from(document.querySelectorAll('div[role=main] div[role=feed] div>a[href]')).map(x=>x.href)");
                if (urls == null || urls.Length == 0)
                {
                    return 0;
                }

                if (urls.Length > fromIndex)
                {
                    index = 0;
                    foreach (var url in urls.Skip(fromIndex).ToList())
                    {
                        if (Cancellation.IsCancellationRequested) break;
                        if (_queries.Contains(url)) continue;
                        _queries.Add(url);
                        await QueryShopInfoAsync(location, keyword, url);
                        if (IntervalSeconds > 0)
                            await Task.Delay(IntervalSeconds * 1000, Cancellation);
                    }
                    fromIndex = urls.Length;
                }
                else
                {
                    index++;
                }

                if (Cancellation.IsCancellationRequested || index > 15)
                {
                    break;
                }

                await _browser.EvaluateAsync("document.querySelector('div[role=\"feed\"]').scrollTo(0,999999)");

                var check = await _browser.EvaluateAsync<bool>("()=>{ if(document.querySelector('p>span>span.HlvSq')) return true;else return false;}");
                if (check)
                {
                    break;
                }

                await Task.Delay(1000, Cancellation);
            }

            return urls?.Length ?? 0;
        }

        /// <summary>
        /// 店铺信息
        /// </summary>
        /// <param name="location">地址</param>
        /// <param name="keyword">商铺</param>
        /// <param name="href">门店信息URL地址</param>
        private async Task QueryShopInfoAsync(string location, string keyword, string href)
        {
            var browser = await Pool.RentAsync(impl =>
            {
                impl.Width = 400;
                impl.Height = 600;
            }, Cancellation);

            if (_options.Debug)
            {
                // 显示浏览器窗口，用于调试
                browser.Window.Show();
            }

            //不加载谷歌的内部API反爬过于严格
            await browser.RouteAbortAsync("https://www.google.com/maps/preview/**");
            await browser.RouteAbortAsync("https://www.google.com/maps/gen_204/**");
            await browser.RouteAbortAsync("https://www.google.com/maps/vt/**");

            try
            {
                try
                {
                    await browser.GotoAsync(href, new LoadOptions
                    {
                        WaitUntil = WaitUntilState.DOMContentLoaded,
                        CancellationToken = Cancellation,
                        Timeout = TimeSpan.FromSeconds(30)
                    });
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (TimeoutException)
                {
                    return;
                }
                catch (Exception e)
                {
                    Logger.LogWarning(e, "打开店铺页面时发生异常");
                    return;
                }

                await Task.Delay(1000, Cancellation);

                GoogleMapShopSearchItem item = null;
                try
                {
                    item = await GoogleMapShopInfoQueryAsync(browser);
                }
                catch (Exception e)
                {
                    Logger.LogDebug(e, "采集数据时发生异常");
                }

                if (item == null || string.IsNullOrWhiteSpace(item.Title))
                {
                    return;
                }

                item.Keyword = keyword;
                item.Location = location;

                try
                {
                    await HandleResultAsync(item);
                }
                catch (Exception e)
                {
                    Logger.LogDebug(e, "处理数据时发生异常");
                }
                item = null;
            }
            finally
            {
                browser.Window.Close();
            }
        }

        protected abstract Task HandleResultAsync(GoogleMapShopSearchItem item);

        public static async Task<GoogleMapShopSearchItem> GoogleMapShopInfoQueryAsync(BrowserSimulator page)
        {
            var result = await page.EvaluateAsync<GoogleMapShopDescription>(@"()=> { return { 
title:document.querySelector('h1.DUwDvf')?.textContent,
avatar:document.querySelector('button[jsaction$=\'.heroHeaderImage\']>img')?.src,
kind:document.querySelector('button[jsaction$=\'.category\']')?.textContent,
descriptions:Array.from(document
    .querySelectorAll('[role=main] [role=region] button[data-item-id][aria-label],[role=main] [role=region] a[data-item-id][aria-label]'))
    .filter(x=>x)
    .map(x=>{return {key:x.getAttribute('data-item-id'),value:x.getAttribute('aria-label'),href:x.getAttribute('href')};})};}");

            if (result == null)
            {
                return null;
            }

            var url = await page.UrlAsync();

            var item = new GoogleMapShopSearchItem()
            {
                Title = result.Title?.Trim(),
                Avatar = result.Avatar,
                Kind = result.Kind,
                Link = url
            };

            if (result.Descriptions != null)
            {
                foreach (var des in result.Descriptions)
                {
                    if (des.Key != null)
                    {
                        if (des.Key.StartsWith("phone"))
                        {
                            item.Phone = ParsePropertyClause(des.Value);
                            continue;
                        }
                        if (des.Key.StartsWith("address"))
                        {
                            item.Address = ParsePropertyClause(des.Value);
                            continue;
                        }
                        if (des.Key.StartsWith("authority"))
                        {
                            item.Authority = des.Href ?? ParsePropertyClause(des.Value);
                            continue;
                        }
                        if (des.Key.StartsWith("oloc"))
                        {
                            item.PlusCode = ParsePropertyClause(des.Value);
                            continue;
                        }
                    }
                }
            }
            return item;
        }

        internal static string ParsePropertyClause(string text)
        {
            if (text == null) return text;
            var idx = text.IndexOf(':');
            if (idx > 0)
            {
                return text.Substring(idx + 1).Trim();
            }
            return text;
        }

        internal static bool TryGetLatLonFromUrl(string url, out double lat, out double lon)
        {
            lat = 0.0; lon = 0.0;
            // URL 中包含 @lat,lon,zoomZ
            if (url.StartsWith("https://www.google.com/maps/place/"))
            {
                var defIndex = url.IndexOf('/', 34);
                if (defIndex < 0) return false;
                if (url.Length != defIndex)
                {
                    var subIndex = url.IndexOf('/', defIndex + 1);
                    if (subIndex < 0) subIndex = url.Length;
                    url = url.Substring(defIndex, subIndex - defIndex);
                    if (url.StartsWith("/@"))
                    {
                        url = url.Substring(2);
                        var split = url.Split(',');
                        if (split.Length >= 2)
                        {
                            if (!double.TryParse(split[0], NumberStyles.Float, CultureInfo.InvariantCulture, out lat)) return false;
                            if (!double.TryParse(split[1], NumberStyles.Float, CultureInfo.InvariantCulture, out lon)) return false;
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public static class GeolocationCalculator
        {
            public const double LatIncrement = 0.02;
            public const double LonIncrement = 0.05;

            public static IEnumerable<GeoCoordinate> Slicing(double latitude, double longitude, double distance)
            {
                var boundaries = new CoordinateBoundaries(latitude, longitude, distance, DistanceUnit.Kilometers);
                for (double lat = boundaries.MinLatitude + LatIncrement; lat < boundaries.MaxLatitude; lat += LatIncrement)
                {
                    for (double lon = IncrementLongitude(boundaries.MinLongitude, LonIncrement); ; lon = IncrementLongitude(lon, LonIncrement))
                    {
                        if (CompareLongitude(lon, boundaries.MaxLongitude) > 0)
                        {
                            break;
                        }
                        yield return new GeoCoordinate(lat, lon,15);
                    }
                }
            }

            private static double IncrementLongitude(double longitude, double increment)
            {
                double newLongitude = longitude + increment;
                if (newLongitude > 180)
                {
                    newLongitude = -180 + (newLongitude - 180);
                }
                return newLongitude;
            }

            public static int CompareLongitude(double longitude1, double longitude2)
            {
                if (longitude1 == longitude2)
                {
                    return 0;
                }
                if (longitude1 > longitude2)
                {
                    if (longitude2 > 0 || longitude1 < 0)
                    {
                        return 1;
                    }
                    if (longitude1 >= 0)
                    {
                        return longitude2.CompareTo(longitude1 - 180);
                    }
                }
                else
                {
                    if (longitude1 > 0 || longitude2 < 0)
                    {
                        return -1;
                    }
                    if (longitude2 >= 0)
                    {
                        return longitude2.CompareTo(longitude1 + 180);
                    }
                }
                return 0;
            }
        }

        private class GoogleMapShopDescription
        {
            public string Title { get; set; }

            public string Kind { get; set; }

            public string Avatar { get; set; }

            public GoogleMapShopProperty[] Descriptions { get; set; }
        }

        private class GoogleMapShopProperty
        {
            public string Key { get; set; }
            public string Value { get; set; }

            public string Href { get; set; }
        }
    }
}
