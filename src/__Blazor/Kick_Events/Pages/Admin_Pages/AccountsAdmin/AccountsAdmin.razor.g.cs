#pragma warning disable 1591
namespace __Blazor.Kick_Events.Pages.Admin_Pages.AccountsAdmin
{
    #line hidden
    using System;
    using System.Linq;
    using global::Microsoft.AspNetCore.Components;
#nullable restore
    internal static class TypeInference
    {
        public static void CreateQuickGrid_0<TGridItem>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Linq.IQueryable<TGridItem> __arg0, int __seq1, global::Microsoft.AspNetCore.Components.QuickGrid.PaginationState __arg1, int __seq2, global::Microsoft.AspNetCore.Components.RenderFragment __arg2)
        {
        __builder.OpenComponent<global::Microsoft.AspNetCore.Components.QuickGrid.QuickGrid<TGridItem>>(seq);
        __builder.AddComponentParameter(__seq0, "Items", __arg0);
        __builder.AddComponentParameter(__seq1, "Pagination", __arg1);
        __builder.AddComponentParameter(__seq2, "ChildContent", __arg2);
        __builder.CloseComponent();
        }
        public static void CreateQuickGrid_0_CaptureParameters<TGridItem>(global::System.Linq.IQueryable<TGridItem> __arg0, out global::System.Linq.IQueryable<TGridItem> __arg0_out, global::Microsoft.AspNetCore.Components.QuickGrid.PaginationState __arg1, out global::Microsoft.AspNetCore.Components.QuickGrid.PaginationState __arg1_out)
        {
        __arg0_out = __arg0;
        __arg1_out = __arg1;
        }
        public static void CreatePropertyColumn_1<TGridItem, TProp>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, global::System.Linq.IQueryable<TGridItem> __syntheticArg0, int __seq0, global::System.Linq.Expressions.Expression<global::System.Func<TGridItem, TProp>> __arg0, int __seq1, bool? __arg1, int __seq2, string __arg2)
        {
        __builder.OpenComponent<global::Microsoft.AspNetCore.Components.QuickGrid.PropertyColumn<TGridItem, TProp>>(seq);
        __builder.AddComponentParameter(__seq0, "Property", __arg0);
        __builder.AddComponentParameter(__seq1, "Sortable", __arg1);
        __builder.AddComponentParameter(__seq2, "Class", __arg2);
        __builder.CloseComponent();
        }
        public static void CreatePropertyColumn_2<TGridItem, TProp>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, global::System.Linq.IQueryable<TGridItem> __syntheticArg0, int __seq0, global::System.Linq.Expressions.Expression<global::System.Func<TGridItem, TProp>> __arg0, int __seq1, bool? __arg1, int __seq2, string __arg2)
        {
        __builder.OpenComponent<global::Microsoft.AspNetCore.Components.QuickGrid.PropertyColumn<TGridItem, TProp>>(seq);
        __builder.AddComponentParameter(__seq0, "Property", __arg0);
        __builder.AddComponentParameter(__seq1, "Sortable", __arg1);
        __builder.AddComponentParameter(__seq2, "Class", __arg2);
        __builder.CloseComponent();
        }
        public static void CreatePropertyColumn_3<TGridItem, TProp>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, global::System.Linq.IQueryable<TGridItem> __syntheticArg0, int __seq0, global::System.Linq.Expressions.Expression<global::System.Func<TGridItem, TProp>> __arg0, int __seq1, bool? __arg1, int __seq2, string __arg2)
        {
        __builder.OpenComponent<global::Microsoft.AspNetCore.Components.QuickGrid.PropertyColumn<TGridItem, TProp>>(seq);
        __builder.AddComponentParameter(__seq0, "Property", __arg0);
        __builder.AddComponentParameter(__seq1, "Sortable", __arg1);
        __builder.AddComponentParameter(__seq2, "Class", __arg2);
        __builder.CloseComponent();
        }
        public static void CreatePropertyColumn_4<TGridItem, TProp>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, global::System.Linq.IQueryable<TGridItem> __syntheticArg0, int __seq0, global::System.Linq.Expressions.Expression<global::System.Func<TGridItem, TProp>> __arg0, int __seq1, bool? __arg1, int __seq2, string __arg2)
        {
        __builder.OpenComponent<global::Microsoft.AspNetCore.Components.QuickGrid.PropertyColumn<TGridItem, TProp>>(seq);
        __builder.AddComponentParameter(__seq0, "Property", __arg0);
        __builder.AddComponentParameter(__seq1, "Sortable", __arg1);
        __builder.AddComponentParameter(__seq2, "Class", __arg2);
        __builder.CloseComponent();
        }
        public static void CreatePropertyColumn_5<TGridItem, TProp>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, global::System.Linq.IQueryable<TGridItem> __syntheticArg0, int __seq0, global::System.Linq.Expressions.Expression<global::System.Func<TGridItem, TProp>> __arg0, int __seq1, bool? __arg1, int __seq2, string __arg2, int __seq3, string __arg3)
        {
        __builder.OpenComponent<global::Microsoft.AspNetCore.Components.QuickGrid.PropertyColumn<TGridItem, TProp>>(seq);
        __builder.AddComponentParameter(__seq0, "Property", __arg0);
        __builder.AddComponentParameter(__seq1, "Sortable", __arg1);
        __builder.AddComponentParameter(__seq2, "Class", __arg2);
        __builder.AddComponentParameter(__seq3, "Title", __arg3);
        __builder.CloseComponent();
        }
        public static void CreateTemplateColumn_6<TGridItem>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, global::System.Linq.IQueryable<TGridItem> __syntheticArg0, int __seq0, object __arg0, int __seq1, string __arg1, int __seq2, global::Microsoft.AspNetCore.Components.RenderFragment<TGridItem> __arg2)
        {
        __builder.OpenComponent<global::Microsoft.AspNetCore.Components.QuickGrid.TemplateColumn<TGridItem>>(seq);
        __builder.AddComponentParameter(__seq0, "title", __arg0);
        __builder.AddComponentParameter(__seq1, "Class", __arg1);
        __builder.AddComponentParameter(__seq2, "ChildContent", __arg2);
        __builder.CloseComponent();
        }
        public static void CreateInputSelect_7<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, object __arg0, int __seq1, TValue __arg1, int __seq2, global::Microsoft.AspNetCore.Components.EventCallback<TValue> __arg2, int __seq3, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg3, int __seq4, global::Microsoft.AspNetCore.Components.RenderFragment __arg4)
        {
        __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.InputSelect<TValue>>(seq);
        __builder.AddComponentParameter(__seq0, "class", __arg0);
        __builder.AddComponentParameter(__seq1, "Value", __arg1);
        __builder.AddComponentParameter(__seq2, "ValueChanged", __arg2);
        __builder.AddComponentParameter(__seq3, "ValueExpression", __arg3);
        __builder.AddComponentParameter(__seq4, "ChildContent", __arg4);
        __builder.CloseComponent();
        }
        public static void CreateInputSelect_8<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, object __arg0, int __seq1, TValue __arg1, int __seq2, global::Microsoft.AspNetCore.Components.EventCallback<TValue> __arg2, int __seq3, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg3, int __seq4, global::Microsoft.AspNetCore.Components.RenderFragment __arg4)
        {
        __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.InputSelect<TValue>>(seq);
        __builder.AddComponentParameter(__seq0, "class", __arg0);
        __builder.AddComponentParameter(__seq1, "Value", __arg1);
        __builder.AddComponentParameter(__seq2, "ValueChanged", __arg2);
        __builder.AddComponentParameter(__seq3, "ValueExpression", __arg3);
        __builder.AddComponentParameter(__seq4, "ChildContent", __arg4);
        __builder.CloseComponent();
        }
    }
}
#pragma warning restore 1591
