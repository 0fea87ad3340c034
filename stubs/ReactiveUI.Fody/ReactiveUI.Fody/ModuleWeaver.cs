// Stand-in for the ReactiveUI.Fody weaver (not served here): only what ElraTec uses.
using System.Collections.Generic;
using System.Linq;
using Fody;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Rocks;

/// <summary>
/// Rewrites the setter of every [Reactive] auto-property of a ReactiveObject into
/// <c>this.RaiseAndSetIfChanged(ref backingField, value, "Name")</c>.
/// </summary>
public class ModuleWeaver : BaseModuleWeaver
{
    public override void Execute()
    {
        var raise = ModuleDefinition.ImportReference(FindTypeDefinition("ReactiveUI.IReactiveObjectExtensions")
            .Methods.Single(m => m.Name == "RaiseAndSetIfChanged"));
        foreach (var type in ModuleDefinition.GetTypes())
        {
            foreach (var prop in type.Properties)
            {
                var attr = prop.CustomAttributes.FirstOrDefault(a => a.AttributeType.FullName == "ReactiveUI.Fody.Helpers.ReactiveAttribute");
                if (attr == null)
                {
                    continue;
                }

                prop.CustomAttributes.Remove(attr);
                var field = type.Fields.FirstOrDefault(f => f.Name == $"<{prop.Name}>k__BackingField");
                if (!IsReactiveObject(type) || field == null || prop.SetMethod == null)
                {
                    WriteError($"[Reactive] {type.FullName}.{prop.Name} must be an auto-property with a setter in a ReactiveObject.", prop.GetMethod);
                    continue;
                }

                // Generic classes are addressed through their open instance (Foo<T>).
                TypeReference self = type.HasGenericParameters ? type.MakeGenericInstanceType(type.GenericParameters.ToArray()) : (TypeReference)type;
                var call = new GenericInstanceMethod(raise);
                call.GenericArguments.Add(self);
                call.GenericArguments.Add(prop.PropertyType);
                var body = prop.SetMethod.Body;
                body.Instructions.Clear();
                body.Variables.Clear();
                body.ExceptionHandlers.Clear();
                var il = body.GetILProcessor();
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldflda, new FieldReference(field.Name, field.FieldType, self));
                il.Emit(OpCodes.Ldarg_1);
                il.Emit(OpCodes.Ldstr, prop.Name);
                il.Emit(OpCodes.Call, call);
                il.Emit(OpCodes.Pop);
                il.Emit(OpCodes.Ret);
            }
        }
    }

    static bool IsReactiveObject(TypeDefinition type)
    {
        for (var t = type; t != null; t = t.BaseType?.Resolve())
        {
            if (t.FullName == "ReactiveUI.ReactiveObject" || t.Interfaces.Any(i => i.InterfaceType.FullName == "ReactiveUI.IReactiveObject"))
            {
                return true;
            }
        }

        return false;
    }

    public override IEnumerable<string> GetAssembliesForScanning()
    {
        yield return "netstandard";
        yield return "mscorlib";
        yield return "System.Runtime";
        yield return "ReactiveUI";
    }

    // ShouldCleanReference stays false: Fody would drop the reference named after the weaver,
    // "ReactiveUI" itself, not the helpers assembly.
}
