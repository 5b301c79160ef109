// Stand-in for the SourceGeneration.ChangeTracking source generator (not served by the registry).
// For each [ChangeTracking] partial class it implements the partial properties, makes public properties of the
// [Notify] fields (all with change notification), and the AcceptChanges members (see ChangeTracking.cs of the
// runtime part). A class whose base is not tracked gets the whole ICascadingChangeTracking implementation; a class
// with a tracked base (State<T> or another [ChangeTracking] class) only adds its own properties and children.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace SourceGeneration.Generator
{
    [Generator(LanguageNames.CSharp)]
    public sealed class ChangeTrackingGenerator : IIncrementalGenerator
    {
        private const string Ns = "SourceGeneration.ChangeTracking";
        private const string Runtime = "global::" + Ns;

        private static readonly SymbolDisplayFormat TypeFormat = SymbolDisplayFormat.FullyQualifiedFormat
            .AddMiscellaneousOptions(SymbolDisplayMiscellaneousOptions.IncludeNullableReferenceTypeModifier);

        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            var sources = context.SyntaxProvider.ForAttributeWithMetadataName(Ns + ".ChangeTrackingAttribute",
                (node, _) => node is ClassDeclarationSyntax,
                (ctx, _) => Generate((INamedTypeSymbol)ctx.TargetSymbol));
            context.RegisterSourceOutput(sources, (spc, source) => spc.AddSource(source.HintName, source.Text));
        }

        private static (string HintName, string Text) Generate(INamedTypeSymbol type)
        {
            var rootForm = !IsTrackedBase(type.BaseType);
            var members = new StringBuilder();
            var children = new List<string>();

            foreach (var property in type.GetMembers().OfType<IPropertySymbol>())
            {
                if (property.IsStatic || property.IsIndexer) continue;
                if (property.DeclaredAccessibility == Accessibility.Public && IsTrackedType(property.Type)) children.Add(property.Name);
                if (!property.IsPartialDefinition || property.PartialImplementationPart != null) continue;
                if (!(property.DeclaringSyntaxReferences.FirstOrDefault()?.GetSyntax() is PropertyDeclarationSyntax syntax)) continue;
                var field = "__" + property.Name;
                var typeName = property.Type.ToDisplayString(TypeFormat);
                members.Append("    ").Append(syntax.Modifiers.ToString()).Append(' ').Append(typeName).Append(' ').Append(property.Name).Append("\n    {\n");
                foreach (var accessor in syntax.AccessorList?.Accessors ?? default)
                {
                    var mods = accessor.Modifiers.Count > 0 ? accessor.Modifiers + " " : "";
                    members.Append("        ").Append(mods).Append(accessor.Keyword.Text)
                        .Append(accessor.Keyword.Text == "get" ? " => " + field + ";\n" : " " + Setter(typeName, field, property.Name) + "\n");
                }
                members.Append("    }\n    private ").Append(typeName).Append(' ').Append(field).Append(";\n\n");
            }

            foreach (var field in type.GetMembers().OfType<IFieldSymbol>())
            {
                if (!field.GetAttributes().Any(a => a.AttributeClass?.ToDisplayString() == Ns + ".NotifyAttribute")) continue;
                var name = field.Name.TrimStart('_');
                name = char.ToUpperInvariant(name[0]) + name.Substring(1);
                var typeName = field.Type.ToDisplayString(TypeFormat);
                if (IsTrackedType(field.Type)) children.Add(name);
                members.Append("    public ").Append(typeName).Append(' ').Append(name).Append("\n    {\n        get => ").Append(field.Name)
                    .Append(";\n        set ").Append(Setter(typeName, field.Name, name)).Append("\n    }\n\n");
            }

            var overridden = type.GetMembers("__AcceptChanges").Any(m => m.GetAttributes()
                .Any(a => a.AttributeClass?.ToDisplayString() == Ns + ".OverrideAcceptChangesMethodAttribute"));
            if (overridden) children.Clear();
            var isChanged = string.Concat(children.Select(c => " || " + Runtime + ".ChangeTracker.IsChanged(" + c + ")"));
            var accept = string.Concat(children.Select(c => " if (" + Runtime + ".ChangeTracker.Accept(" + c + ")) __cascadingChanged = true;"));

            if (rootForm)
            {
                var access = type.IsSealed ? "private " : "protected ";
                var virt = type.IsSealed ? access : access + "virtual ";
                members.Append("    ").Append(access).Append("bool __changed;\n")
                    .Append("    ").Append(access).Append("bool __cascadingChanged;\n")
                    .Append("    private int __changeVersion;\n")
                    .Append("    private global::System.Action? __changesAccepted;\n")
                    .Append("    ").Append(access).Append("void OnPropertyChanging(string propertyName) { }\n")
                    .Append("    ").Append(access).Append("void OnPropertyChanged(string propertyName) => __changed = true;\n")
                    .Append("    ").Append(virt).Append("bool __IsChanged() => __changed").Append(isChanged).Append(";\n")
                    .Append("    ").Append(virt).Append("void __AcceptChanges() { __cascadingChanged = false;").Append(accept).Append(" }\n")
                    .Append("    public void AcceptChanges()\n    {\n        __AcceptChanges();\n")
                    .Append("        if (!__changed && !__cascadingChanged) return;\n")
                    .Append("        __changed = __cascadingChanged = false;\n        __changeVersion++;\n        __changesAccepted?.Invoke();\n    }\n")
                    .Append("    bool global::System.ComponentModel.IChangeTracking.IsChanged => __IsChanged();\n")
                    .Append("    int ").Append(Runtime).Append(".ICascadingChangeTracking.ChangeVersion => __changeVersion;\n")
                    .Append("    event global::System.Action? ").Append(Runtime)
                    .Append(".ICascadingChangeTracking.ChangesAccepted { add => __changesAccepted += value; remove => __changesAccepted -= value; }\n");
            }
            else if (children.Count > 0)
            {
                members.Append("    protected override bool __IsChanged() => base.__IsChanged()").Append(isChanged).Append(";\n")
                    .Append("    protected override void __AcceptChanges() { base.__AcceptChanges();").Append(accept).Append(" }\n");
            }

            var text = new StringBuilder("// <auto-generated/> by the SourceGeneration.ChangeTracking stand-in generator\n#nullable enable\n");
            if (!type.ContainingNamespace.IsGlobalNamespace)
                text.Append("namespace ").Append(type.ContainingNamespace.ToDisplayString()).Append(";\n\n");
            text.Append("partial class ").Append(type.Name);
            if (type.TypeParameters.Length > 0)
                text.Append('<').Append(string.Join(", ", type.TypeParameters.Select(t => t.Name))).Append('>');
            if (rootForm) text.Append(" : ").Append(Runtime).Append(".ICascadingChangeTracking");
            text.Append("\n{\n").Append(members).Append("}\n");

            var hintName = type.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat).Replace("global::", "")
                .Replace('<', '{').Replace('>', '}').Replace(", ", ",") + ".ChangeTracking.g.cs";
            return (hintName, text.ToString());
        }

        private static string Setter(string typeName, string field, string name) =>
            "{ if (!global::System.Collections.Generic.EqualityComparer<" + typeName + ">.Default.Equals(" + field + ", value)) { OnPropertyChanging(\""
            + name + "\"); " + field + " = value; OnPropertyChanged(\"" + name + "\"); } }";

        private static bool HasTrackingAttribute(ITypeSymbol type) =>
            type.GetAttributes().Any(a => a.AttributeClass?.ToDisplayString() == Ns + ".ChangeTrackingAttribute");

        /// <summary>The base implements the tracking members itself (State&lt;T&gt;, a generated class from metadata, or a [ChangeTracking] class here).</summary>
        private static bool IsTrackedBase(INamedTypeSymbol type)
        {
            for (; type != null; type = type.BaseType)
                if (HasTrackingAttribute(type) || type.AllInterfaces.Any(i => i.ToDisplayString() == Ns + ".ICascadingChangeTracking")) return true;
            return false;
        }

        /// <summary>A value of this type may hold changes that cascade to its owner.</summary>
        private static bool IsTrackedType(ITypeSymbol type)
        {
            if (type is ITypeParameterSymbol parameter) return parameter.ConstraintTypes.Any(IsTrackedType);
            if (type.AllInterfaces.Any(i => i.ToDisplayString() == "System.ComponentModel.IChangeTracking")) return true;
            return type is INamedTypeSymbol named && IsTrackedBase(named);
        }
    }
}
