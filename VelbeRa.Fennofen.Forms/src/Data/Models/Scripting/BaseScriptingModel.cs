/*
 * Gives scripting models equality by Id: two T instances are equal when both are non-null and
 * their Ids match, and the hash code is the Id itself.
 */
using System;

namespace VelbeRa.Fennofen.Forms.Data.Models.Scripting
{
    public class BaseScriptingModel<T> : IModel, IEquatable<T> where T : class, IModel, new()
    {
        public virtual int Id { get; private set; }

        public override int GetHashCode() => Id;

        public virtual bool Equals(T other) => !ReferenceEquals(other, null) && (ReferenceEquals(this, other) || other.Id == Id);

        public override bool Equals(object obj) =>
            ReferenceEquals(this, obj) || obj is T item && Equals(item);
    }
}
