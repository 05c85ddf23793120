// Stand-in for the vendor's JetBrains.Rd serializers (rd-net): values are written in binary by their
// static type, the built-in kinds here and other classes through the types registrar.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using JetBrains.Lifetimes;
using JetBrains.Rd.Impl;

namespace JetBrains.Rd
{
  /// <summary>Serializes the types the built-in serializers don't know.</summary>
  public interface ITypesRegistrar
  {
    void Write(Serializers serializers, BinaryWriter writer, Type type, object value);

    object Read(Serializers serializers, BinaryReader reader, Type type);
  }
}

namespace JetBrains.Rd.Impl
{
  public sealed class Serializers
  {
    private readonly ITypesRegistrar myRegistrar;

    public Serializers(Lifetime lifetime, TaskScheduler scheduler, ITypesRegistrar registrar)
    {
      myRegistrar = registrar;
    }

    public void Write(BinaryWriter writer, Type type, object value)
    {
      switch (Type.GetTypeCode(type))
      {
        case TypeCode.Boolean: writer.Write((bool) value); return;
        case TypeCode.Int32: writer.Write((int) value); return;
        case TypeCode.String:
          writer.Write(value != null);
          if (value != null)
            writer.Write((string) value);
          return;
      }
      if (type == typeof(TimeSpan))
      {
        writer.Write(((TimeSpan) value).Ticks);
        return;
      }
      var elementType = GetElementType(type);
      if (elementType != null)
      {
        var items = ((IEnumerable) value)?.Cast<object>().ToList();
        writer.Write(items?.Count ?? -1);
        foreach (var item in items ?? new List<object>())
          Write(writer, elementType, item);
        return;
      }
      myRegistrar.Write(this, writer, type, value);
    }

    public object Read(BinaryReader reader, Type type)
    {
      switch (Type.GetTypeCode(type))
      {
        case TypeCode.Boolean: return reader.ReadBoolean();
        case TypeCode.Int32: return reader.ReadInt32();
        case TypeCode.String: return reader.ReadBoolean() ? reader.ReadString() : null;
      }
      if (type == typeof(TimeSpan))
        return TimeSpan.FromTicks(reader.ReadInt64());
      var elementType = GetElementType(type);
      if (elementType != null)
      {
        var count = reader.ReadInt32();
        if (count < 0)
          return null;
        var list = (IList) Activator.CreateInstance(type);
        for (var i = 0; i < count; i++)
          list.Add(Read(reader, elementType));
        return list;
      }
      return myRegistrar.Read(this, reader, type);
    }

    /// <summary>The item type of a List&lt;T&gt;, else null.</summary>
    private static Type GetElementType(Type type)
      => type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
  }
}
