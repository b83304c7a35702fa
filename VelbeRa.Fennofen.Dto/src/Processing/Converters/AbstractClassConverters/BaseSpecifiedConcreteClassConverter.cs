/*
 * Contract resolver that returns no contract converter for any non-abstract type assignable to
 * GridTileDTO, so a concrete tile is deserialized by plain property mapping; every other type
 * keeps Json.NET's default converter resolution.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace VelbeRa.Fennofen.Dto.Processing.Converters.AbstractClassConverters
{
    public class BaseSpecifiedConcreteClassConverter : DefaultContractResolver
    {
        protected override JsonConverter ResolveContractConverter(Type objectType)
        {
            if (typeof(GridTileDTO).IsAssignableFrom(objectType) && !objectType.IsAbstract)
            {
                return null; // pretend GridTileDTOConverter is not specified (thus avoiding a stack overflow)
            }
            return base.ResolveContractConverter(objectType);
        }
    }
}
