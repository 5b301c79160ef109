/*
 * Declares a grid filter field from a property expression: it registers itself in the cascading
 * MudQuickGrid's FilterFields on initialization and removes itself on disposal. After the first
 * render it resolves the member's name and declared type from the expression and fills any unset
 * Title, Options and Type, first from the grid column registered under that name and then from
 * MudQuickPropertyReflector metadata.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Welrevel.Components.MudExtensions;
public class MudQuickPropertyFilter<TData>: ComponentBase,IMudQuickProperty<TData>,IDisposable where TData:class
{
    [CascadingParameter]
    MudQuickGrid<TData>? Grid {get;set;}

    [Parameter]
    public Expression<Func<TData, object>>? Property{ get; set; }

    [Parameter]
    public MudQuickPropertyType Type {get;set;}

    [Parameter]
    public string? Title { get; set; }

    
    [Parameter]
    public string? Format {get;set;}

    /// <summary>
    /// 选择
    /// </summary>
    [Parameter]
    public Dictionary<object,string>? Options{ get; set; }

    
    [Parameter]
    public TimestampType?   Timestamp { get; set; }

    /// <summary>
    /// Alias of Timestamp; both names read and write the same value.
    /// </summary>
    [Parameter]
    public TimestampType? TimestampType { get => Timestamp; set => Timestamp = value; }


    [Parameter]
    public int Md{get;set;} = 12;

    /// <summary>
    /// Alias of Md, so setting either changes the single stored width.
    /// </summary>
    [Parameter]
    public int Xs { get => Md; set => Md = value; }

    public string? Name {get;private set;}


    public System.Type? RawType {get;private set;}


    Expression<Func<TData, object>> IMudQuickProperty<TData>.Field => Property!;


    protected override void OnAfterRender(bool firstRender)
    {
        if(firstRender){
            if(Property is null)return;

            // 检测原始类型
            var body = Property.Body;
            // Value-type members are wrapped in a Convert node to become object, e.g. x => x.Age,
            // so it is stripped to reach the member access; other expression shapes leave Name and
            // RawType null.
            if (body is UnaryExpression uEx && uEx.NodeType == ExpressionType.Convert) {
                body = uEx.Operand;
            }

            if (body is not MemberExpression memberExpression) return;

            Name = memberExpression.Member.Name;

            if (memberExpression.Member is PropertyInfo property) {
                RawType = property.PropertyType;

            } else if (memberExpression.Member is FieldInfo field) {
                RawType = field.FieldType;
            } 

            // 从已注册的数据字段获取数据属性
            if(Grid.GetColumn(Name) is MudBlazor.Column<TData> col){

                // 获取标题
                if(Title is null){
                    Title = col.Title;
                }
                // Column values are applied before the reflector metadata, so they win wherever
                // both supply a value.
                if(col is IMudQuickPropertyColumn<TData> quick){
                    if(Options is null) Options = quick.Options;
                    if(Type==0)            Type = quick.Type;     
                    
                }
            }

            // 从静态
            var prop = MudQuickPropertyReflector.GetFields(typeof(TData)).FirstOrDefault(x => x.Name == Name);

            if(prop is not null){
                // 从静态日子
                if(Title == null) Title = prop.Title;
                if(Options == null)      Options = prop.Options;
                if(Type == 0)            Type = prop.Type;
            }

        }
        base.OnAfterRender(firstRender);
    }

    /// <summary>
    /// 初始化搜索特性
    /// </summary>
    protected override void OnInitialized()
    {
        // Filters without a Property are never registered and so never appear in FilterFields.
        if(Property is null)return;

        Grid.FilterFields.Add(this);
    }

    public void Dispose() => Grid?.FilterFields.Remove(this);
}
