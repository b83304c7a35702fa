/*
 * Json.NET serialization binder that controls type names in JSON. On reading it resolves the name
 * with Type.GetType and rejects any resolved type outside an allowed set: types from the DTO
 * assembly, object, string, value types, and arrays or generics built only from these. On writing
 * it renames types registered with DtoConfigurator.DtoConverter, whether the type itself, a
 * generic argument or an array element, to their converter's Latest type, so older classes are
 * written under the latest name.
 */
using System;
using System.Collections;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using VelbeRa.Fennofen.Dto.Processing;
using VelbeRa.Fennofen.Dto.Processing.Converters;

namespace VelbeRa.Fennofen.Dto.Processing.Converters
{
    internal class DtoSerializationBinder : ISerializationBinder
    {
        public Type BindToType(string assemblyName, string typeName)
        {
            // The assemblyName argument is not used; a name Type.GetType cannot resolve gives
            // null, which skips the check below.
            Type type = Type.GetType(typeName);
            if (type != null && !IsBindable(type))
            {
                throw new JsonSerializationException($"Type '{typeName}' is not a data transfer type.");
            }
            return type;
        }

        private static bool IsBindable(Type type)
        {
            // Arrays are judged by element type, so int[][] passes in two steps down to int.
            if (type.IsArray)
            {
                return IsBindable(type.GetElementType());
            }

            // A generic passes when its definition is a DTO type, a value type such as Nullable<>,
            // or a collection implementing IEnumerable, and each type argument passes too:
            // List<string> passes, while List<Uri> fails because Uri is a class from another
            // assembly.
            if (type.IsConstructedGenericType)
            {
                Type definition = type.GetGenericTypeDefinition();
                bool definitionAllowed = definition.Assembly == typeof(BaseDto).Assembly
                                         || definition.IsValueType
                                         || typeof(IEnumerable).IsAssignableFrom(definition);
                return definitionAllowed && type.GenericTypeArguments.All(IsBindable);
            }

            // Any other class from outside the DTO assembly is refused, even one deriving from a
            // DTO type.
            return type.Assembly == typeof(BaseDto).Assembly
                   || type == typeof(object)
                   || type == typeof(string)
                   || type.IsValueType;
        }

        public void BindToName(Type serializedType, out string assemblyName, out string typeName)
        {
            // Defaults used for types no branch below handles: the full name with no assembly
            // name.
            typeName = serializedType.FullName;
            assemblyName = null;

            // Registered types are checked first, so a registered generic or array type is named
            // through its own converter and not rebuilt from its parts.
            if (DtoConfigurator.DtoConverter.TypeIsRegistered(serializedType))
            {
                assemblyName = "VelbeRa.Fennofen.Dto";
                BaseConverter converter = DtoConfigurator.DtoConverter.GetConverter(serializedType);
                // A null converter keeps the type's own name; otherwise the converter's Latest
                // type is written with its assembly-qualified name.
                Type serializedTypeAsLatest = converter == null ? serializedType : converter.Latest;
                typeName = serializedTypeAsLatest.AssemblyQualifiedName;
                return;
            }

            // Generics are rebuilt with each registered argument swapped for its Latest type: if
            // UserModelV1 were registered with Latest UserModel, List<UserModelV1> would be
            // written as List<UserModel>; assemblyName stays null here.
            if (serializedType.IsConstructedGenericType)
            {
                var convertedGenericArguments = serializedType.GenericTypeArguments.Select(t =>
                {
                    if (DtoConfigurator.DtoConverter.TypeIsRegistered(t))
                    {
                        BaseConverter converter = DtoConfigurator.DtoConverter.GetConverter(t);
                        return converter == null ? t : converter.Latest;
                    }
                    return t;
                }).ToArray();
                var genericDefinition = serializedType.GetGenericTypeDefinition();
                var convertedGenericType = genericDefinition.MakeGenericType(convertedGenericArguments);

                typeName = convertedGenericType.AssemblyQualifiedName;
                return;
            }

            // Arrays are rewritten only when the element type is registered; int[] falls through
            // to the default full name.
            if (serializedType.IsArray && DtoConfigurator.DtoConverter.TypeIsRegistered(serializedType.GetElementType()))
            {
                var elementType = serializedType.GetElementType();
                BaseConverter converter = DtoConfigurator.DtoConverter.GetConverter(elementType);
                Type serializedTypeAsLatest = converter == null ? elementType.MakeArrayType() : converter.Latest.MakeArrayType();
                typeName = serializedTypeAsLatest.AssemblyQualifiedName;
                return;
            }

        }
    }
}
