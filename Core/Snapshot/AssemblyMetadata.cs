/*
 * Opens an assembly file through System.Reflection.Metadata and, where one can be found, its
 * portable PDB, and turns what it reads into the names and statements a coverage snapshot stores.
 * TryOpen is the only way in; an instance owns both readers until Dispose. HasAttribute answers
 * attribute questions about a method token by checking the method, its property or event
 * accessors, and its chain of enclosing types. GetMethods pairs each method definition with its
 * visible sequence points and names it through TypeName and MethodName. MethodName uses the nested
 * signature provider to spell parameter types.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using System.Reflection.PortableExecutable;

namespace JetBrains.dotCover.Snapshot
{
  /// <summary>
  /// What a snapshot needs from an assembly file: the attributes on its code and, from its portable
  /// PDB, the statements of its methods. Names are written the way Mono's coverage profiler writes them.
  /// </summary>
  public sealed class AssemblyMetadata : IDisposable
  {
    private readonly PEReader myPe;
    private readonly MetadataReader myReader;
    private readonly MetadataReaderProvider myPdb;

    /// <summary>
    /// Takes ownership of the PE reader. If no PDB is found or the PDB is malformed, myPdb stays
    /// null and GetMethods yields nothing.
    /// </summary>
    private AssemblyMetadata(PEReader pe, string file)
    {
      myPe = pe;
      myReader = pe.GetMetadataReader();
      try
      {
        // The callback opens a candidate PDB path only when that file exists; returning null tells
        // the reader there is no PDB at that path.
        pe.TryOpenAssociatedPortablePdb(file, path => File.Exists(path) ? File.OpenRead(path) : null, out myPdb, out _);
      }
      catch (BadImageFormatException) { }
    }

    /// <summary>Null when the file is missing or is no .NET assembly.</summary>
    public static AssemblyMetadata TryOpen(string file)
    {
      // An empty or missing path gives null without opening anything.
      if (string.IsNullOrEmpty(file) || !File.Exists(file))
        return null;
      // On success the stream passes to the new instance; on every other path it is disposed
      // below.
      var pe = new PEReader(File.OpenRead(file));
      try
      {
        // A file with no metadata, or with metadata that is not an assembly, falls through to
        // null, as does a corrupt header.
        if (pe.HasMetadata && pe.GetMetadataReader().IsAssembly)
          return new AssemblyMetadata(pe, file);
      }
      catch (BadImageFormatException) { }
      pe.Dispose();
      return null;
    }

    /// <summary>
    /// Only the simple name, without version or culture.
    /// </summary>
    public string Name => myReader.GetString(myReader.GetAssemblyDefinition().Name);

    /// <summary>Whether the method, its property or event, or a type that holds it has an attribute of a matching name.</summary>
    public bool HasAttribute(int methodToken, Func<string, bool> isMatch)
    {
      // The low 24 bits are the row number: token 100663300 is 0x06000004, the fourth method row.
      var handle = MetadataTokens.MethodDefinitionHandle(methodToken & 0xFFFFFF);
      var method = myReader.GetMethodDefinition(handle);
      if (HasAttribute(method.GetCustomAttributes(), isMatch))
        return true;
      var typeHandle = method.GetDeclaringType();
      var type = myReader.GetTypeDefinition(typeHandle);
      // An attribute on a property counts for its getter and setter.
      foreach (var property in type.GetProperties().Select(myReader.GetPropertyDefinition))
      {
        var accessors = property.GetAccessors();
        if ((accessors.Getter == handle || accessors.Setter == handle) && HasAttribute(property.GetCustomAttributes(), isMatch))
          return true;
      }
      foreach (var e in type.GetEvents().Select(myReader.GetEventDefinition))
      {
        var accessors = e.GetAccessors();
        if ((accessors.Adder == handle || accessors.Remover == handle || accessors.Raiser == handle) &&
            HasAttribute(e.GetCustomAttributes(), isMatch))
          return true;
      }
      // Walks outward through enclosing types, so a method in Outer.Inner checks Inner and then
      // Outer; base types are not checked.
      for (; !typeHandle.IsNil; typeHandle = myReader.GetTypeDefinition(typeHandle).GetDeclaringType())
        if (HasAttribute(myReader.GetTypeDefinition(typeHandle).GetCustomAttributes(), isMatch))
          return true;
      return false;
    }

    /// <summary>The methods that have statements in the PDB; none without a PDB.</summary>
    public IEnumerable<(string Type, string Name, int Token, string File, List<SnapshotStatement> Statements)> GetMethods()
    {
      if (myPdb == null)
        yield break;
      var pdb = myPdb.GetMetadataReader();
      foreach (var handle in myReader.MethodDefinitions)
      {
        // Hidden points are dropped, so a method with only hidden points is skipped like one with
        // none.
        var points = pdb.GetMethodDebugInformation(handle.ToDebugInformationHandle()).GetSequencePoints()
          .Where(p => !p.IsHidden).ToList();
        if (points.Count == 0)
          continue;
        var method = myReader.GetMethodDefinition(handle);
        // Hits start at 0 and are filled in later from the profiler's counts.
        var statements = points.Select(p => new SnapshotStatement(p.Offset, p.StartLine, p.StartColumn, 0)).ToList();
        // The file comes from the first visible point's document, so a method whose points span
        // several documents is listed under that one.
        yield return (TypeName(method.GetDeclaringType()), MethodName(handle), MetadataTokens.GetToken(handle),
          pdb.GetString(pdb.GetDocument(points[0].Document).Name), statements);
      }
    }

    public void Dispose()
    {
      myPdb?.Dispose();
      myPe.Dispose();
    }

    /// <summary>
    /// An attribute is known by the full name of the type that declares its constructor.
    /// </summary>
    private bool HasAttribute(CustomAttributeHandleCollection attributes, Func<string, bool> isMatch) =>
      attributes.Select(myReader.GetCustomAttribute).Any(a => isMatch(AttributeTypeName(a.Constructor)));

    private string AttributeTypeName(EntityHandle constructor)
    {
      // A constructor defined in this assembly, or a reference to one elsewhere; any other parent
      // kind yields an empty name for isMatch.
      if (constructor.Kind == HandleKind.MethodDefinition)
        return TypeName(myReader.GetMethodDefinition((MethodDefinitionHandle) constructor).GetDeclaringType());
      var parent = myReader.GetMemberReference((MemberReferenceHandle) constructor).Parent;
      return parent.Kind == HandleKind.TypeReference ? TypeName((TypeReferenceHandle) parent)
        : parent.Kind == HandleKind.TypeDefinition ? TypeName((TypeDefinitionHandle) parent) : "";
    }

    private string TypeName(TypeDefinitionHandle handle)
    {
      var type = myReader.GetTypeDefinition(handle);
      var outer = type.GetDeclaringType();
      // Nested types are joined with '.', not '+': Sample.Outer.Inner.
      var prefix = outer.IsNil ? myReader.GetString(type.Namespace) : TypeName(outer);
      return Join(prefix, myReader.GetString(type.Name));
    }

    private string TypeName(TypeReferenceHandle handle)
    {
      var type = myReader.GetTypeReference(handle);
      // A reference scoped to another type reference is nested, so its prefix is that type's full
      // name.
      var prefix = type.ResolutionScope.Kind == HandleKind.TypeReference
        ? TypeName((TypeReferenceHandle) type.ResolutionScope)
        : myReader.GetString(type.Namespace);
      return Join(prefix, myReader.GetString(type.Name));
    }

    /// <summary>
    /// A type in the global namespace keeps its bare name.
    /// </summary>
    private static string Join(string prefix, string name) => prefix.Length == 0 ? name : prefix + "." + name;

    /// <summary>"Name (int,string[])", as Mono writes it.</summary>
    private string MethodName(MethodDefinitionHandle handle)
    {
      var method = myReader.GetMethodDefinition(handle);
      // The method handle is the generic context, so type and method parameters resolve to their
      // declared names.
      var signature = method.DecodeSignature(new MonoTypeNames(this), handle);
      // Only parameter types are used; a method without parameters gives "Name ()".
      return myReader.GetString(method.Name) + " (" + string.Join(",", signature.ParameterTypes) + ")";
    }

    /// <summary>Mono's names of the types in a signature.</summary>
    private sealed class MonoTypeNames : ISignatureTypeProvider<string, MethodDefinitionHandle>
    {
      private readonly AssemblyMetadata myOwner;

      public MonoTypeNames(AssemblyMetadata owner) { myOwner = owner; }

      public string GetPrimitiveType(PrimitiveTypeCode code)
      {
        switch (code)
        {
          case PrimitiveTypeCode.Boolean: return "bool";
          case PrimitiveTypeCode.Int16: return "int16";
          case PrimitiveTypeCode.UInt16: return "uint16";
          case PrimitiveTypeCode.Int32: return "int";
          case PrimitiveTypeCode.UInt32: return "uint";
          case PrimitiveTypeCode.Int64: return "long";
          case PrimitiveTypeCode.UInt64: return "ulong";
          case PrimitiveTypeCode.IntPtr: return "intptr";
          case PrimitiveTypeCode.UIntPtr: return "uintptr";
          case PrimitiveTypeCode.TypedReference: return "typedbyref";
          // Codes not listed fall back to the lowercase enum name, such as "string", "double" or
          // "object".
          default: return code.ToString().ToLowerInvariant();
        }
      }

      public string GetTypeFromDefinition(MetadataReader reader, TypeDefinitionHandle handle, byte rawTypeKind) => myOwner.TypeName(handle);
      public string GetTypeFromReference(MetadataReader reader, TypeReferenceHandle handle, byte rawTypeKind) => myOwner.TypeName(handle);
      public string GetTypeFromSpecification(MetadataReader reader, MethodDefinitionHandle context, TypeSpecificationHandle handle, byte rawTypeKind) =>
        reader.GetTypeSpecification(handle).DecodeSignature(this, context);
      public string GetSZArrayType(string elementType) => elementType + "[]";
      /// <summary>
      /// Rank 2 gives "int[,]"; a rank-1 multidimensional array prints like a single-dimension one.
      /// </summary>
      public string GetArrayType(string elementType, ArrayShape shape) => elementType + "[" + new string(',', shape.Rank - 1) + "]";
      public string GetByReferenceType(string elementType) => elementType + "&";
      public string GetPointerType(string elementType) => elementType + "*";
      /// <summary>
      /// Pinning and custom modifiers leave no trace in the name.
      /// </summary>
      public string GetPinnedType(string elementType) => elementType;
      public string GetModifiedType(string modifier, string unmodifiedType, bool isRequired) => unmodifiedType;
      /// <summary>
      /// Every function pointer type gets this same text.
      /// </summary>
      public string GetFunctionPointerType(MethodSignature<string> signature) => "*()";
      /// <summary>
      /// The generic name keeps its arity suffix: "System.Collections.Generic.List`1&lt;int&gt;".
      /// </summary>
      public string GetGenericInstantiation(string genericType, ImmutableArray<string> typeArguments) =>
        genericType + "<" + string.Join(",", typeArguments) + ">";

      /// <summary>
      /// Indexes the generic parameters of the context method's declaring type, giving a name such
      /// as "T".
      /// </summary>
      public string GetGenericTypeParameter(MethodDefinitionHandle context, int index)
      {
        var reader = myOwner.myReader;
        var type = reader.GetTypeDefinition(reader.GetMethodDefinition(context).GetDeclaringType());
        return reader.GetString(reader.GetGenericParameter(type.GetGenericParameters()[index]).Name);
      }

      /// <summary>
      /// Indexes the context method's own generic parameters.
      /// </summary>
      public string GetGenericMethodParameter(MethodDefinitionHandle context, int index)
      {
        var reader = myOwner.myReader;
        return reader.GetString(reader.GetGenericParameter(reader.GetMethodDefinition(context).GetGenericParameters()[index]).Name);
      }
    }
  }
}
