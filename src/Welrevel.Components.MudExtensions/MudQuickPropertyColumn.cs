/*
 * Renders a MudDataGrid property column whose cell text is formatted by value kind and column
 * Type: booleans as yes/no or a "true:false" Format pair, option keys through a lookup dictionary,
 * dates and Unix timestamps with default patterns, and other IFormattable values through Format.
 * On the first parameter pass the column fills any unset Title, Format, Options and Type from
 * MudQuickPropertyReflector metadata for the row type, then computes header and cell CSS classes
 * from Align, Sortable and Type.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Welrevel.Components.MudExtensions
{
    /// <summary>
    /// A property column for <see cref="MudDataGrid{TData}"/> with quick formatting of cell values.
    /// </summary>
    public class MudQuickPropertyColumn<TData, TProperty> :
        PropertyColumn<TData, TProperty>,
        IMudQuickPropertyColumn<TData>
    {

        /// <summary>
        /// Set on the first OnParametersSet so metadata merging and class building run once;
        /// otherwise CellClass would be appended to itself on every parameter update, though later
        /// changes to Align or Type are not reflected either.
        /// </summary>
        bool _parametersSeted = false;
        

        /// <summary>
        /// Indicates the type of cell data for asp-for.
        /// </summary>
        [Parameter]
        public MudQuickPropertyType Type { get; set; }

        /// <summary>
        /// Gets or sets the align of the column, leaving it unset uses the browsers default.
        /// </summary>
        [Parameter]
        public TextAlign? Align { get; set; }

        /// <summary>
        /// 选择
        /// </summary>
        [Parameter]
        public Dictionary<object, string>? Options { get; set; }

        [Parameter]
        public TimestampType?   Timestamp { get; set; }


        /// <summary>
        /// The column reports no content format and a string property type; CellContent below
        /// builds the displayed text itself.
        /// </summary>
        protected override string? ContentFormat => null;

        protected override System.Type PropertyType => typeof(string);

        protected override object? CellContent(TData item)
        {
            var val = PropertyFunc(item);
            if(val is null) return null;

            // A Format such as "Yes:No" splits at the first colon: true shows "Yes", false shows
            // "No", and "Yes:" leaves false cells empty. A Format without a colon falls through to
            // the generic steps, which end in ToString.
            if(val is bool b){
                if(Format is null) return b ? "是" : "否";
                
                var index = Format.IndexOf(':');
                if(index >= 0){
                    if(b) return Format[..index];

                    return index + 1 < Format.Length ? Format[(index + 1)..] : null;
                }
            }


            // Labels are looked up by the boxed raw value, so keys must match its runtime type,
            // e.g. an int key 1 does not match a long value 1.
            if(Type == MudQuickPropertyType.Options && Options is not null && 
                Options.TryGetValue(val ?? "", out var opt)
            ){
                return opt;
            }

            // DateTime and DateTimeOffset values get date patterns only when Type is DateTime or
            // Date; otherwise they reach the Format or ToString fallback.
            if(val is DateTime dt)
            {
                if(Type == MudQuickPropertyType.DateTime) {
                    return dt.ToString(Format ?? "yyyy-MM-dd HH:mm:ss");
                }
                if(Type == MudQuickPropertyType.Date) {
                    return dt.ToString(Format ?? "yyyy-MM-dd");
                }
            }else if(val is DateTimeOffset dto)
            {
                if(Type == MudQuickPropertyType.DateTime) {
                    return dto.ToString(Format ?? "yyyy-MM-dd HH:mm:ss");
                }
                if(Type == MudQuickPropertyType.Date) {
                    return dto.ToString(Format ?? "yyyy-MM-dd");
                }
            }else if(val is DateOnly d){
                return d.ToString(Format ?? "yyyy-MM-dd");
            }else if(val is long timestamp){
                if(Type == MudQuickPropertyType.DateTime)
                {
                    if(timestamp <= 0) return null;

                    // 转换为本地时间
                    DateTime local;

                    // 时间戳为毫秒
                    if(timestamp > 253402300799){
                        // Values above the threshold are read as milliseconds and the rest as
                        // seconds, e.g. 1700000000 as seconds and 1700000000000 as milliseconds,
                        // both shown in the process's local time zone.
                        local = DateTimeOffset.FromUnixTimeMilliseconds(timestamp).LocalDateTime;
                    }else{
                        // 时间戳为秒
                        local = DateTimeOffset.FromUnixTimeSeconds(timestamp).LocalDateTime;
                    }

                    return local.ToString(Format ?? "yyyy-MM-dd HH:mm:ss");
                }
            }

            // Remaining values use Format as an IFormattable pattern when one is set, else plain
            // ToString.
            if (Format is not null && val is IFormattable formattable)
            {
                return formattable.ToString(Format, null);
            }

            return val.ToString();
        }

        protected override void OnParametersSet()
        {
            base.OnParametersSet();
            if(_parametersSeted)return;
            _parametersSeted = true;

            var fields = MudQuickPropertyReflector.GetFields(typeof(TData));

            // Metadata is matched by PropertyName; parameters set in markup take precedence, and a
            // Type of 0 counts as unset.
            MudQuickPropertyInfo? prop = fields.FirstOrDefault(x => x.Name == PropertyName);

            if(prop != null){
                // A title equal to the property name is treated as the default, so the metadata's
                // display title replaces it.
                if(Title == null || Title == PropertyName){
                    if(!string.IsNullOrWhiteSpace(prop.Title)){
                        Title = prop.Title;
                    }
                }
                if(Format == null)       Format = prop.Format;
                if(Options == null)      Options = prop.Options;
                if(Type == 0)            Type = prop.Type;
            }

            HeaderClass = GetHeadClass();

            CellClass = GetCellClass();
        }

        /// <summary>
        /// An explicit Center or Right align maps to that class and other explicit aligns give
        /// none; with no Align, non-text columns that are not sortable are centered.
        /// </summary>
        internal string? GetHeadClass(){
            // 如果指定
            if(Align != null){
                if(Align == TextAlign.Center) return "center";
                if(Align == TextAlign.Right) return "right";
            }
            else if(Sortable != true && Type != MudQuickPropertyType.Text && Type != MudQuickPropertyType.TextMultiline){
                return "center";
            }
            return null;
        }

        /// <summary>
        /// 获取类型样式
        /// </summary>
        /// <returns></returns>
        private string? GetCellClass()
        {
            // 根据类型
            var sb = new StringBuilder(Type switch
            {
                MudQuickPropertyType.CheckBox => "cell-bool",
                MudQuickPropertyType.Date => "cell-date",
                MudQuickPropertyType.Time => "cell-time",
                MudQuickPropertyType.DateTime => "cell-datetime",
                MudQuickPropertyType.Ingeter => "cell-number",
                MudQuickPropertyType.Floating => "cell-number",
                MudQuickPropertyType.TextMultiline => "cell-text-multiline",
                MudQuickPropertyType.Guid => "cell-guid",
                MudQuickPropertyType.Text => "cell-text",
                MudQuickPropertyType.Options => "cell-option",
                _ => "cell-text"
            });

            // 如果指定
            if(Align != null){
                if(Align == TextAlign.Center) sb.Append(" center");
                else if(Align == TextAlign.Right) sb.Append(" right");
            }
            else if(Sortable != true && Type != MudQuickPropertyType.Text && Type != MudQuickPropertyType.TextMultiline){
                sb.Append(" center");
            }

            // The CellClass given in markup is kept as a suffix, e.g. Type Date, Align Right and
            // CellClass "x" give "cell-date right x".
            if(CellClass != null)
                sb.Append($" {CellClass}");

            return sb.ToString();
        }
    }
}
