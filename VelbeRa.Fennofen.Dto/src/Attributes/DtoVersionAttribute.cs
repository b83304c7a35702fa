/*
 * Attribute that tags a DTO class with its type and version number, both fixed at construction and
 * read-only.
 */
using System;

namespace VelbeRa.Fennofen.Dto.Attributes
{

    public class DtoVersionAttribute : Attribute
    {
        public DtoVersionAttribute(Type type, int version)
        {
            this.Version = version;
            this.DtoType = type;
        }

        public int Version { get; }
        public Type DtoType { get; }
    }

}
