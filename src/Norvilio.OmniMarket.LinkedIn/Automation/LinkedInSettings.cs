/*
 * LinkedIn settings, saved to and loaded from local storage as a single object.
 */
using MudBlazor;
using Norvilio.OmniMarket.States;
using Norvilio.OmniMarket.Services;

namespace Norvilio.OmniMarket.LinkedIn.Automation;

internal class LinkedInSettings 
{

    /// <summary>
    /// 最大并行数量
    /// </summary>
    public int MaxDegreeOfParallelism { get; set; } = 4;

    /// <summary>
    /// Im任务参数
    /// </summary>
    public AutomaImParameters ImParameters { get; set; } = new();

    /// <summary>
    /// 养号模式参数
    /// </summary>
    public AutomaTrainParameters TrainParameters { get; set; } = new()
    {
        MaxFaulted = 1,
    };
    public CollectParameters CollectParameters { get; set; } = new ();
    public PostParameters PostParameters { get; set; } = new ();

    /// <summary>
    /// Rebuilds any parameter object that is null. With System.Text.Json, an explicit null in
    /// stored JSON overrides the property initializers. The rebuilt TrainParameters repeats the
    /// initializer's MaxFaulted of 1.
    /// </summary>
    public void Init()
    {
        this.ImParameters ??= new();
        this.TrainParameters ??= new()
        {
            MaxFaulted=1
        };
        this.CollectParameters??= new ();
        this.PostParameters??= new ();
    }
}
