// The razor compiler's type-inference helpers that SearchPeopleDataGrid and SearchGooglePeopleDataGrid
// call: each opens the generic MudQuickPropertyColumn / MudQuickPropertyFilter and adds the parameters passed.
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Welrevel.Components.MudExtensions;

namespace __Blazor.Norvilio.OmniMarket.LinkedIn.Components.DataGrid.SearchPeopleDataGrid
{
    /// <summary>
    /// Each helper takes a __syntheticArg whose static type fixes T, so T and TProperty are
    /// inferred from the arguments; the argument's value is never read. Every helper pairs one
    /// OpenComponent with one CloseComponent and adds parameters at the sequence numbers the caller
    /// passes, which must stay stable between renders for the render tree diff to line up.
    /// </summary>
    internal static class TypeInference
    {
        /// <summary>
        /// Opens a column typed by both the row type and the property type, then sets Property,
        /// Title, HeaderStyle and CellTemplate at sequence numbers s0 to s3.
        /// </summary>
        public static void CreateMudQuickPropertyColumn_0<T, TProperty>(RenderTreeBuilder builder, int seq, T __syntheticArg, int s0, Expression<Func<T, TProperty>> property, int s1, string title, int s2, string headerStyle, int s3, RenderFragment<CellContext<T>> cellTemplate)
        {
            builder.OpenComponent<MudQuickPropertyColumn<T, TProperty>>(seq);
            builder.AddComponentParameter(s0, "Property", property);
            builder.AddComponentParameter(s1, "Title", title);
            builder.AddComponentParameter(s2, "HeaderStyle", headerStyle);
            builder.AddComponentParameter(s3, "CellTemplate", cellTemplate);
            builder.CloseComponent();
        }

        /// <summary>
        /// The same column with only Property and Title set; HeaderStyle and CellTemplate keep
        /// whatever defaults the component has.
        /// </summary>
        public static void CreateMudQuickPropertyColumn_1<T, TProperty>(RenderTreeBuilder builder, int seq, T __syntheticArg, int s0, Expression<Func<T, TProperty>> property, int s1, string title)
        {
            builder.OpenComponent<MudQuickPropertyColumn<T, TProperty>>(seq);
            builder.AddComponentParameter(s0, "Property", property);
            builder.AddComponentParameter(s1, "Title", title);
            builder.CloseComponent();
        }

        /// <summary>
        /// Sets Property, Title and CellTemplate, leaving HeaderStyle unset.
        /// </summary>
        public static void CreateMudQuickPropertyColumn_2<T, TProperty>(RenderTreeBuilder builder, int seq, T __syntheticArg, int s0, Expression<Func<T, TProperty>> property, int s1, string title, int s2, RenderFragment<CellContext<T>> cellTemplate)
        {
            builder.OpenComponent<MudQuickPropertyColumn<T, TProperty>>(seq);
            builder.AddComponentParameter(s0, "Property", property);
            builder.AddComponentParameter(s1, "Title", title);
            builder.AddComponentParameter(s2, "CellTemplate", cellTemplate);
            builder.CloseComponent();
        }

        /// <summary>
        /// Same parameters as _1, so it simply forwards to it.
        /// </summary>
        public static void CreateMudQuickPropertyColumn_3<T, TProperty>(RenderTreeBuilder builder, int seq, T __syntheticArg, int s0, Expression<Func<T, TProperty>> property, int s1, string title)
            => CreateMudQuickPropertyColumn_1(builder, seq, __syntheticArg, s0, property, s1, title);

        /// <summary>
        /// Same parameters as _0, so it simply forwards to it.
        /// </summary>
        public static void CreateMudQuickPropertyColumn_4<T, TProperty>(RenderTreeBuilder builder, int seq, T __syntheticArg, int s0, Expression<Func<T, TProperty>> property, int s1, string title, int s2, string headerStyle, int s3, RenderFragment<CellContext<T>> cellTemplate)
            => CreateMudQuickPropertyColumn_0(builder, seq, __syntheticArg, s0, property, s1, title, s2, headerStyle, s3, cellTemplate);

        /// <summary>
        /// Type is added at s1 and Title at s2, so the order of parameters follows the sequence
        /// numbers passed in.
        /// </summary>
        public static void CreateMudQuickPropertyColumn_5<T, TProperty>(RenderTreeBuilder builder, int seq, T __syntheticArg, int s0, Expression<Func<T, TProperty>> property, int s1, MudQuickPropertyType type, int s2, string title)
        {
            builder.OpenComponent<MudQuickPropertyColumn<T, TProperty>>(seq);
            builder.AddComponentParameter(s0, "Property", property);
            builder.AddComponentParameter(s1, "Type", type);
            builder.AddComponentParameter(s2, "Title", title);
            builder.CloseComponent();
        }

        /// <summary>
        /// A filter has only the row type as a generic parameter because its property expression
        /// returns object; TimestampType is nullable and is passed through even when null.
        /// </summary>
        public static void CreateMudQuickPropertyFilter_6<T>(RenderTreeBuilder builder, int seq, T __syntheticArg, int s0, Expression<Func<T, object>> property, int s1, TimestampType? timestampType)
            where T : class
        {
            builder.OpenComponent<MudQuickPropertyFilter<T>>(seq);
            builder.AddComponentParameter(s0, "Property", property);
            builder.AddComponentParameter(s1, "TimestampType", timestampType);
            builder.CloseComponent();
        }
    }
}

namespace __Blazor.Norvilio.OmniMarket.LinkedIn.Components.DataGrid.SearchGooglePeopleDataGrid
{
    /// <summary>
    /// The same pattern for the second grid. Its columns _0 to _3 set only Property, so _1 to _3
    /// all forward to _0.
    /// </summary>
    internal static class TypeInference
    {
        public static void CreateMudQuickPropertyColumn_0<T, TProperty>(RenderTreeBuilder builder, int seq, T __syntheticArg, int s0, Expression<Func<T, TProperty>> property)
        {
            builder.OpenComponent<MudQuickPropertyColumn<T, TProperty>>(seq);
            builder.AddComponentParameter(s0, "Property", property);
            builder.CloseComponent();
        }

        public static void CreateMudQuickPropertyColumn_1<T, TProperty>(RenderTreeBuilder builder, int seq, T __syntheticArg, int s0, Expression<Func<T, TProperty>> property)
            => CreateMudQuickPropertyColumn_0(builder, seq, __syntheticArg, s0, property);

        public static void CreateMudQuickPropertyColumn_2<T, TProperty>(RenderTreeBuilder builder, int seq, T __syntheticArg, int s0, Expression<Func<T, TProperty>> property)
            => CreateMudQuickPropertyColumn_0(builder, seq, __syntheticArg, s0, property);

        public static void CreateMudQuickPropertyColumn_3<T, TProperty>(RenderTreeBuilder builder, int seq, T __syntheticArg, int s0, Expression<Func<T, TProperty>> property)
            => CreateMudQuickPropertyColumn_0(builder, seq, __syntheticArg, s0, property);

        /// <summary>
        /// Adds a CellTemplate after the property at s1.
        /// </summary>
        public static void CreateMudQuickPropertyColumn_4<T, TProperty>(RenderTreeBuilder builder, int seq, T __syntheticArg, int s0, Expression<Func<T, TProperty>> property, int s1, RenderFragment<CellContext<T>> cellTemplate)
        {
            builder.OpenComponent<MudQuickPropertyColumn<T, TProperty>>(seq);
            builder.AddComponentParameter(s0, "Property", property);
            builder.AddComponentParameter(s1, "CellTemplate", cellTemplate);
            builder.CloseComponent();
        }

        /// <summary>
        /// Sortable is nullable, so a null value is also added as a parameter and passed to the
        /// component.
        /// </summary>
        public static void CreateMudQuickPropertyColumn_5<T, TProperty>(RenderTreeBuilder builder, int seq, T __syntheticArg, int s0, Expression<Func<T, TProperty>> property, int s1, bool? sortable, int s2, MudQuickPropertyType type)
        {
            builder.OpenComponent<MudQuickPropertyColumn<T, TProperty>>(seq);
            builder.AddComponentParameter(s0, "Property", property);
            builder.AddComponentParameter(s1, "Sortable", sortable);
            builder.AddComponentParameter(s2, "Type", type);
            builder.CloseComponent();
        }

        /// <summary>
        /// Sets the filter's Property and its Xs value at s0 and s1.
        /// </summary>
        public static void CreateMudQuickPropertyFilter_6<T>(RenderTreeBuilder builder, int seq, T __syntheticArg, int s0, Expression<Func<T, object>> property, int s1, int xs)
            where T : class
        {
            builder.OpenComponent<MudQuickPropertyFilter<T>>(seq);
            builder.AddComponentParameter(s0, "Property", property);
            builder.AddComponentParameter(s1, "Xs", xs);
            builder.CloseComponent();
        }

        /// <summary>
        /// Same signature as _6, so it forwards; _8 to _11 below do the same.
        /// </summary>
        public static void CreateMudQuickPropertyFilter_7<T>(RenderTreeBuilder builder, int seq, T __syntheticArg, int s0, Expression<Func<T, object>> property, int s1, int xs)
            where T : class
            => CreateMudQuickPropertyFilter_6(builder, seq, __syntheticArg, s0, property, s1, xs);

        public static void CreateMudQuickPropertyFilter_8<T>(RenderTreeBuilder builder, int seq, T __syntheticArg, int s0, Expression<Func<T, object>> property, int s1, int xs)
            where T : class
            => CreateMudQuickPropertyFilter_6(builder, seq, __syntheticArg, s0, property, s1, xs);

        public static void CreateMudQuickPropertyFilter_9<T>(RenderTreeBuilder builder, int seq, T __syntheticArg, int s0, Expression<Func<T, object>> property, int s1, int xs)
            where T : class
            => CreateMudQuickPropertyFilter_6(builder, seq, __syntheticArg, s0, property, s1, xs);

        public static void CreateMudQuickPropertyFilter_10<T>(RenderTreeBuilder builder, int seq, T __syntheticArg, int s0, Expression<Func<T, object>> property, int s1, int xs)
            where T : class
            => CreateMudQuickPropertyFilter_6(builder, seq, __syntheticArg, s0, property, s1, xs);

        public static void CreateMudQuickPropertyFilter_11<T>(RenderTreeBuilder builder, int seq, T __syntheticArg, int s0, Expression<Func<T, object>> property, int s1, int xs)
            where T : class
            => CreateMudQuickPropertyFilter_6(builder, seq, __syntheticArg, s0, property, s1, xs);

        /// <summary>
        /// A filter that passes a TimestampType instead of Xs.
        /// </summary>
        public static void CreateMudQuickPropertyFilter_12<T>(RenderTreeBuilder builder, int seq, T __syntheticArg, int s0, Expression<Func<T, object>> property, int s1, TimestampType? timestampType)
            where T : class
        {
            builder.OpenComponent<MudQuickPropertyFilter<T>>(seq);
            builder.AddComponentParameter(s0, "Property", property);
            builder.AddComponentParameter(s1, "TimestampType", timestampType);
            builder.CloseComponent();
        }
    }
}
