/*
 * Writes a graph of IBlurSerializable objects to a stream in a compact binary form and rebuilds it
 * later, keeping shared references and cycles intact. Serialize writes a root key and two position
 * placeholders, lets the root object write itself through the public Write overloads, then appends
 * a type table and goes back to fill in the placeholders. Deserialize maps attribute ids to types
 * from loaded assemblies, reads the type table first, then returns to the object data. It rebuilds
 * each object by running its non-public BlurSerializer constructor on an uninitialized instance.
 * Objects are numbered in the order they are first met, so every Read call made by an object's
 * constructor must mirror, in order and kind, the Write calls made by its Serialize method.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Drawing;

namespace GARSALIA.Core
{
    /// <summary>
    /// Each instance works in one direction only: Serialize fills the writer fields and Deserialize
    /// fills the reader fields, so a Read method on a serializing instance, or a Write on a
    /// deserializing one, meets null fields. When the large-stack option is used, the worker thread
    /// runs the whole walk while the calling thread waits.
    /// </summary>
    public class BlurSerializer
    {
        /// <summary>
        /// Describes one type argument of a generic BlurSerializable type as stored in the type
        /// table. Key is a BlurAttribute id when IsBlurry is set, otherwise one of the primitive
        /// codes 0 to 13 chosen in BuildNestedTypeInfo. Params holds the argument's own arguments,
        /// or null when the argument is not generic.
        /// </summary>
        private class GenericTypeInfo
        {
            public int Key { get; }
            public bool IsBlurry { get; }
            public GenericTypeInfo[] Params { get; }

            public GenericTypeInfo(int key, bool isBlurry, GenericTypeInfo[] parameters)
            {
                Key = key;
                IsBlurry = isBlurry;
                Params = parameters;
            }
        }

        /// <summary>
        /// One entry of the type table built during Serialize. Index is the position at which the
        /// type was registered; it is both the number written before each new object's contents and
        /// the entry's place in the table. Key and Schema come from the type's BlurAttribute, and
        /// GenericTypeInfo is null for non-generic types.
        /// </summary>
        private readonly struct TypeInfo
        {
            public int Index { get; }
            public int Key { get; }
            public int Schema { get; }
            public GenericTypeInfo[] GenericTypeInfo { get; }

            public TypeInfo(int index, int id, int schema, GenericTypeInfo[] genericTypeInfos)
            {
                Index = index;
                Key = id;
                Schema = schema;
                GenericTypeInfo = genericTypeInfos;
            }
        }


        /// <summary>
        /// Stack size in bytes for the optional worker thread; the SERIALIZATION_STACK_SIZE dev
        /// flag can replace it in both Serialize and Deserialize.
        /// </summary>
        private const int defaultStackSize = 8000000;



        /// <summary>
        /// Collects the assemblies whose types may carry BlurAttribute. By default only assemblies
        /// already in the current AppDomain are checked; otherwise every .dll beside the executing
        /// assembly is loaded, and files that fail to load are skipped. Either way an assembly is
        /// kept only if its full name passes IsRelevantAssemblyName. Deserialize uses the default,
        /// so types in assemblies not yet loaded cannot be found by id.
        /// </summary>
        public static List<Assembly> GetBlurAssemblies(bool useAlreadyLoadedOnly = true)
        {
            var toRet = new List<Assembly>();
            if (useAlreadyLoadedOnly)
            {
                var assemblies = AppDomain.CurrentDomain.GetAssemblies();
                foreach (var assembly in assemblies)
                {
                    var fullName = assembly.FullName;
                    if (IsRelevantAssemblyName(fullName))
                        toRet.Add(assembly);
                }
            }
            else
            {
                string directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                foreach (var file in Directory.GetFiles(directory, "*.dll"))
                {
                    Assembly assembly;
                    try
                    {
                        assembly = Assembly.LoadFrom(file);
                    }
                    catch { continue; }
                    var fullName = assembly.FullName;
                    if (IsRelevantAssemblyName(fullName))
                        toRet.Add(assembly);
                }
            }
            return toRet;
        }

        private static bool IsRelevantAssemblyName(string fullName)
        {
            // Matching is a case-insensitive prefix test on the full display name, which begins
            // with the simple name; for example a name starting with "Workspace" passes because it
            // is upper-cased to "WORKSPACE" before the test.
            var name = fullName.ToUpper();
            return name.StartsWith("GARSALIA.") ||
                name.StartsWith("UI.") ||
                name.StartsWith("IN") ||
                name.StartsWith("WORKSPACE") ||
                name.StartsWith("DATATESTSOURCES");
        }


        /// <summary>
        /// Scratch space for the raw-value Read&lt;T&gt;/Write&lt;T&gt; paths and for the
        /// element-by-element array and list readers; each value passes through its first sizeof(T)
        /// bytes.
        /// </summary>
        private readonly byte[] _buffer = new byte[1024];
        /// <summary>
        /// Shared by _bw, _br and the raw-value paths; the header handling reads and sets Position,
        /// so the stream must be seekable.
        /// </summary>
        private readonly Stream _stream;
        /// <summary>
        /// Writer side: maps an ObjectIDGenerator id to the object number written for it, so a
        /// second reference to the same instance is written as a back-reference instead of a copy.
        /// The root is entered as number 0 before anything is written.
        /// </summary>
        private Dictionary<long, int> _objectLookup;
        /// <summary>
        /// Next object number to hand out while writing; it starts at 1 because 0 belongs to the
        /// root.
        /// </summary>
        private int _objectIndex;
        /// <summary>
        /// Next type-table position; RegisterNewTypes increments it once for each type it adds.
        /// </summary>
        private int _typeIndex;
        /// <summary>
        /// Types in registration order; SaveRootObject writes the table from this list, so list
        /// position equals TypeInfo.Index and equals the reader's _loadedTypes index.
        /// </summary>
        private List<TypeInfo> _orderedTypes;
        /// <summary>
        /// Finds the TypeInfo of a type already registered, so each type is added to the table
        /// once.
        /// </summary>
        private Dictionary<System.Type, TypeInfo> _typeLookup;
        private BinaryWriter _bw;
        /// <summary>
        /// Gives each distinct instance a stable id by reference identity, so objects whose Equals
        /// or GetHashCode are overridden are still told apart.
        /// </summary>
        private System.Runtime.Serialization.ObjectIDGenerator _idGenerator;

        /// <summary>
        /// Reader side: objects in the order they were created, which matches the writer's
        /// numbering, so a back-reference to number k resolves to element k.
        /// </summary>
        private List<IBlurSerializable> _loadedObjects;
        /// <summary>
        /// Types indexed like the writer's _orderedTypes; an entry is null when its stored id maps
        /// to no known type, which keeps later indices aligned.
        /// </summary>
        private List<System.Type> _loadedTypes;
        /// <summary>
        /// Schema version stored for each type in the table, keyed by the resolved type, which for
        /// generics is the closed type.
        /// </summary>
        private Dictionary<System.Type, int> _schemaLookup;
        private Dictionary<int, int> _schemasForRemovedTypes; //stores the index of a removed type and maps it to the stored schema version
        /// <summary>
        /// Caches the BlurSerializer-taking constructor per type, so reflection runs once per type
        /// per Deserialize call.
        /// </summary>
        private Dictionary<System.Type, System.Reflection.ConstructorInfo> _constructorLookup;
        private BinaryReader _br;
        /// <summary>
        /// Objects that implement IBlurSerializableWithCallback, in creation order; they are called
        /// only after the whole graph is read, when every reference has been filled in.
        /// </summary>
        private List<IBlurSerializableWithCallback> _objectsToCallBackOnDeserialize;
        /// <summary>
        /// Actions added through OnDeserializationComplete; they run after every
        /// OnGraphDeserialized call.
        /// </summary>
        private List<Action> _callbacks;
        /// <summary>
        /// Attribute id to type map built from the scanned assemblies plus any typeOverrides;
        /// exposed through SerializableTypes.
        /// </summary>
        private Dictionary<int, System.Type> _serializableTypes;

        /// <summary>
        /// A new encoding is built on each access. No byte-order mark is written, and because
        /// throwOnInvalidBytes is set, invalid UTF-8 met while reading strings throws instead of
        /// being replaced.
        /// </summary>
        private static System.Text.UTF8Encoding Utf8NoBom => new(encoderShouldEmitUTF8Identifier: false, throwOnInvalidBytes: true);

        /// <summary>
        /// Caller-supplied value carried through unchanged, so Serialize methods and
        /// deserialization constructors can read context from the serializer they receive.
        /// </summary>
        public object UserInfo { get; private init; }

        /// <summary>
        /// Private: instances are created only by Serialize and Deserialize, which set up the
        /// fields for their own direction.
        /// </summary>
        private BlurSerializer(Stream stream)
        {
            _stream = stream;
        }

        /// <summary>
        /// Writes the whole graph reachable from objectToSerialize. A null root is written as the
        /// single int int.MaxValue, which Deserialize turns back into null. Otherwise the layout is
        /// int 0 (the root's object number), two longs later patched with the type-table start and
        /// end, the root's own data, and then the type table. The writer is disposed with
        /// leaveOpen, so the stream stays open, and it is flushed (to disk for a FileStream) even
        /// when serialization throws.
        /// </summary>
        public static void Serialize(Stream stream, IBlurSerializable objectToSerialize, bool useSeparateThreadWithLargeStack = false, object userInfo = null)
        {
            // all of our blurry serialization will be z endian reversed if loaded on a big endian machine, so we'll just prevent it
            if (!BitConverter.IsLittleEndian)
                throw new InvalidOperationException($"BlurSerializer can only be used on Little Endian systems!");

            if (objectToSerialize is null)
            {
                // leaveOpen keeps the caller's stream usable after this writer is disposed.
                using (var bw = new BinaryWriter(stream, Utf8NoBom, leaveOpen: true))
                {
                    bw.Write(int.MaxValue);
                    bw.Flush();
                    if (stream is FileStream fs)
                        fs.Flush(flushToDisk: true);
                    else
                        stream.Flush();
                }
                return;
            }

            // Only the writer-side fields are set here; the reader-side ones stay null on this
            // instance.
            var serializer = new BlurSerializer(stream) { UserInfo = userInfo };
            serializer._typeLookup = new Dictionary<System.Type, TypeInfo>();
            serializer._typeIndex = 0;
            serializer._orderedTypes = new List<TypeInfo>();

            serializer._idGenerator = new System.Runtime.Serialization.ObjectIDGenerator();
            serializer._objectIndex = 1;
            serializer._bw = new BinaryWriter(stream, Utf8NoBom, leaveOpen: true);
            // The root is numbered 0 up front, so a reference back to the root from inside the
            // graph is written as -0, which is 0, and is read back as _loadedObjects[0].
            serializer._objectLookup = new Dictionary<long, int>() { { serializer._idGenerator.GetId(objectToSerialize, out _), 0 } };

            // No type index follows the root's number, because the root's type is always
            // registered first, at index 0, and the reader takes _loadedTypes[0] for it.
            serializer.Write(0); //root object key

            try
            {
                if (useSeparateThreadWithLargeStack)
                {
                    //we have a deeply nested structure that will blow the stack for very large documents on a separate thread that lets us up the stack size
                    Exception otherThreadException = null;
                    var waiter = new ManualResetEvent(false);
                    int stackSizeInt = defaultStackSize;
                    // Leaves stackSizeInt at the default unless the dev flag supplies a value.
                    DevFlags.GetValueAsInt(DevFlags.Flags.SERIALIZATION_STACK_SIZE, ref stackSizeInt);

                    // The whole recursive walk runs on this thread. Any exception is caught here,
                    // stored, and rethrown on the calling thread after the event is set, so the
                    // caller sees failures as if the work had run inline.
                    var theThread = new Thread(new ParameterizedThreadStart((ob) =>
                    {
                        try
                        {
                            serializer.SaveRootObject((IBlurSerializable)ob);
                        }
                        catch (Exception ex)
                        {
                            otherThreadException = ex;
                        }
                        finally
                        {
                            // Set in finally so the caller is released whether the walk finished
                            // or threw.
                            waiter.Set();
                        }
                    }), stackSizeInt);

                    theThread.Start(objectToSerialize);
                    // Blocks the caller until the worker is done; the captured exception is only
                    // checked after this returns.
                    waiter.WaitOne();
                    if (otherThreadException != null)
                        throw otherThreadException;
                }
                else
                {
                    serializer.SaveRootObject(objectToSerialize);
                }
            }
            finally
            {
                // Runs even on failure, so partial output reaches the stream. In that case the
                // header placeholders still hold long.MinValue, which Deserialize rejects with
                // FileLoadException.
                serializer._bw.Flush();
                serializer._bw.Dispose();
                if (stream is FileStream fs)
                    fs.Flush(flushToDisk: true);
                else
                    stream.Flush();
            }
        }


        /// <summary>
        /// Queues an action to run once the whole graph is read, after every OnGraphDeserialized
        /// call, in the order the actions were added. The list exists only on a deserializing
        /// instance, so this is called from deserialization constructors or from
        /// OnGraphDeserialized.
        /// </summary>
        public void OnDeserializationComplete(Action callback)
        {
            _callbacks.Add(callback);
        }

        /// <summary>
        /// Reads the next two ints as an object number and a type index, then restores the stream
        /// position, so nothing is consumed. The second int is a type index only when the next
        /// record is a new object. An index outside the table, or a type that no longer resolves,
        /// gives null.
        /// </summary>
        public System.Type PeekNextType()
        {
            long p = _stream.Position;
            int key = _br.ReadInt32();
            int typeIndex = _br.ReadInt32();
            _stream.Position = p;
            if (typeIndex < 0 || typeIndex >= _loadedTypes.Count)
                return null;
            else
                return _loadedTypes[typeIndex];
        }

        /// <summary>
        /// Adds the type and then each base type that still implements IBlurSerializable and is not
        /// yet registered, giving them consecutive indices. For example, with indices 0–2 in use, a
        /// new type C deriving from a new B deriving from an already registered A gets 3, B gets 4,
        /// and the loop stops at A. Every type reached, bases included, must carry BlurAttribute;
        /// otherwise BlurSerializerMissingAttributeException is thrown, after any earlier types in
        /// the chain were already added.
        /// </summary>
        private void RegisterNewTypes(System.Type type)
        {
            do
            {
                var att = (BlurAttribute)Attribute.GetCustomAttribute(type, typeof(BlurAttribute));
                if (att == null) throw new Core.BlurSerializerMissingAttributeException();

                TypeInfo newInfo;
                if (!type.IsGenericType)
                {
                    newInfo = new TypeInfo(_typeIndex++, att.Id, att.Schema, null);
                }
                else
                {
                    newInfo = new TypeInfo(_typeIndex++, att.Id, att.Schema, BuildNestedTypeInfo(type));
                }

                _typeLookup.Add(type, newInfo);
                _orderedTypes.Add(newInfo);
                // BaseType becomes null past object, and IsAssignableFrom(null) returns false,
                // which ends the loop.
                type = type.BaseType;
            }
            while ((typeof(IBlurSerializable).IsAssignableFrom(type) == true) && (_typeLookup.ContainsKey(type) == false)); //I wish we could do where T : IBlurSerializable
        }

        /// <summary>
        /// Describes each type argument of a closed generic type, recursing into arguments that are
        /// themselves generic. An argument with BlurAttribute is stored by its id. One without must
        /// be one of the fourteen listed types, stored as a code from 0 (bool) to 13 (string).
        /// Anything else, including a generic argument without the attribute, throws
        /// SerializationException. For a type Foo&lt;int, Bar&gt; where Bar carries the attribute,
        /// the result is {7, not blurry} and {Bar's id, blurry}.
        /// </summary>
        private GenericTypeInfo[] BuildNestedTypeInfo(System.Type type)
        {
            var generics = type.GenericTypeArguments;
            var typeInfos = new GenericTypeInfo[generics.Length];
            for (int i = 0; i < generics.Length; i++)
            {
                var itype = generics[i];
                var attr = (BlurAttribute)Attribute.GetCustomAttribute(itype, typeof(BlurAttribute));
                if (attr is null)
                {
                    // A non-generic argument without the attribute is looked up in the fixed code
                    // list; ReadNestedTypeInfo maps the same codes back, so the two lists must
                    // stay in step.
                    if (!itype.IsGenericType)
                    {
                        int key;
                        if (itype == typeof(bool))
                            key = 0;
                        else if (itype == typeof(byte))
                            key = 1;
                        else if (itype == typeof(sbyte))
                            key = 2;
                        else if (itype == typeof(char))
                            key = 3;
                        else if (itype == typeof(decimal))
                            key = 4;
                        else if (itype == typeof(double))
                            key = 5;
                        else if (itype == typeof(float))
                            key = 6;
                        else if (itype == typeof(int))
                            key = 7;
                        else if (itype == typeof(uint))
                            key = 8;
                        else if (itype == typeof(long))
                            key = 9;
                        else if (itype == typeof(ulong))
                            key = 10;
                        else if (itype == typeof(short))
                            key = 11;
                        else if (itype == typeof(ushort))
                            key = 12;
                        else if (itype == typeof(string))
                            key = 13;
                        else
                            throw new SerializationException($"Type {itype.Name} not supported in a generic type!");
                        typeInfos[i] = new GenericTypeInfo(key, false, null);
                    }
                    else
                        throw new SerializationException($"Generic type {itype.Name} not BlurSerializable!");
                }
                else
                {
                    if (itype.IsGenericType)
                    {
                        // Generic attributed arguments keep their own argument list, so nesting
                        // such as Foo<Bar<int>> is described to any depth.
                        typeInfos[i] = new GenericTypeInfo(attr.Id, true, BuildNestedTypeInfo(itype));
                    }
                    else
                        typeInfos[i] = new GenericTypeInfo(attr.Id, true, null);
                }
            }
            return typeInfos;
        }

        /// <summary>
        /// Writes an argument list as a count byte followed, for each argument, by a blurry flag
        /// byte, its int key and its own list. A null list is a single 0 byte, which is also how a
        /// non-generic type ends. Foo&lt;int&gt; thus becomes the byte 1, the byte 0, the int 7 and
        /// the byte 0. Because the count is a byte, only counts up to 255 are stored.
        /// </summary>
        private void WriteNestedTypeInfo(GenericTypeInfo[] genericTypeInfo)
        {
            if (genericTypeInfo is null)
            {
                Write((byte)0);
                return;
            }

            Write((byte)genericTypeInfo.Length);
            for (int i = 0; i < genericTypeInfo.Length; i++)
            {
                var gti = genericTypeInfo[i];
                Write(gti.IsBlurry ? (byte)1 : (byte)0);
                Write(gti.Key);
                WriteNestedTypeInfo(gti.Params);
            }
        }

        /// <summary>
        /// Registers the root type first so it takes index 0, writes two long placeholders,
        /// serializes the root's contents, then appends the type table and seeks back to patch the
        /// placeholders. The table comes after the data because types are discovered while the
        /// graph is written, and it is complete only once the walk ends.
        /// </summary>
        private void SaveRootObject(IBlurSerializable objectToSerialize)
        {
            var type = objectToSerialize.GetType();
            //write the type info
            RegisterNewTypes(type);


            //Write the location of the header info for now...  we'll come back later and overwrite...
            long typePos = _stream.Position;
            // Patched below with the position where the type table starts; it keeps long.MinValue
            // only if the walk never finishes.
            _bw.Write(long.MinValue); //types start pos (must overwrite)
            // Patched below with the position just past the type table; the reader uses it both as
            // the table's end and as the place to leave the stream.
            _bw.Write(long.MinValue); //header start pos
            // The root's contents follow directly; its object number and type index are implied (0
            // and 0), so neither is written here.
            objectToSerialize.Serialize(this);

            // Despite its name, this is where the type table begins; it goes into the first
            // placeholder.
            long thEndPos = _stream.Position;

            //write the type info to the end
            foreach (var info in _orderedTypes)
            {
                // Entries follow _orderedTypes order, which the reader relies on to rebuild index
                // positions; each entry is the attribute id, the schema, and the nested argument
                // description.
                Write(info.Key);
                Write(info.Schema);
                WriteNestedTypeInfo(info.GenericTypeInfo);
            }

            // End of the type table; it goes into the second placeholder.
            long thHeaderPos = _stream.Position;

            // Both positions are 8-byte longs written over the two 8-byte placeholders, so nothing
            // after them is touched.
            _stream.Position = typePos;
            Write(thEndPos);
            Write(thHeaderPos);

            //reset to end
            _stream.Seek(0, SeekOrigin.End);
        }





        /// <summary>
        /// Consumes one argument list written by WriteNestedTypeInfo. It returns type closed over
        /// the decoded arguments, or type unchanged when the count byte is 0. Blurry arguments are
        /// looked up by id in serializableTypes, and primitive codes are mapped back through the
        /// fixed list. With a null serializableTypes, as for a type that no longer resolves, the
        /// bytes are still consumed so the stream lands on the next table entry, and the result is
        /// null.
        /// </summary>
        private System.Type ReadNestedTypeInfo(System.Type type, Dictionary<int, System.Type> serializableTypes)
        {
            int nestedTypes = ReadByte();
            if (nestedTypes == 0)
            {
                return type;
            }
            var genericTypes = new System.Type[nestedTypes];
            for (int i = 0; i < nestedTypes; i++)
            {
                var isBlurry = ReadByte();
                var idOrPrim = ReadInt();
                if (isBlurry == 0)
                {
                    if (idOrPrim == 0) genericTypes[i] = typeof(bool);
                    else if (idOrPrim == 1) genericTypes[i] = typeof(byte);
                    else if (idOrPrim == 2) genericTypes[i] = typeof(sbyte);
                    else if (idOrPrim == 3) genericTypes[i] = typeof(char);
                    else if (idOrPrim == 4) genericTypes[i] = typeof(decimal);
                    else if (idOrPrim == 5) genericTypes[i] = typeof(double);
                    else if (idOrPrim == 6) genericTypes[i] = typeof(float);
                    else if (idOrPrim == 7) genericTypes[i] = typeof(int);
                    else if (idOrPrim == 8) genericTypes[i] = typeof(uint);
                    else if (idOrPrim == 9) genericTypes[i] = typeof(long);
                    else if (idOrPrim == 10) genericTypes[i] = typeof(ulong);
                    else if (idOrPrim == 11) genericTypes[i] = typeof(short);
                    else if (idOrPrim == 12) genericTypes[i] = typeof(ushort);
                    else if (idOrPrim == 13) genericTypes[i] = typeof(string);
                    else throw new SerializationException("Tried to deserialize a non-primitive, non-Blurserializale generic type argument!");
                }
                else
                {
                    if (serializableTypes != null)
                    {
                        serializableTypes.TryGetValue(idOrPrim, out System.Type ty);
                        genericTypes[i] = ty;
                    }
                }
                // Recurses for the argument's own arguments; for a non-generic argument this only
                // reads its 0 count byte and returns the argument unchanged.
                genericTypes[i] = ReadNestedTypeInfo(genericTypes[i], serializableTypes);
            }
            return type?.MakeGenericType(genericTypes);
        }

        /// <summary>
        /// Set only by Deserialize, once the stream is known to hold a graph; null on a serializing
        /// instance.
        /// </summary>
        public IReadOnlyDictionary<int, System.Type> SerializableTypes => _serializableTypes;

        /// <summary>
        /// Reads back what Serialize wrote and returns the root, or null when the stream holds only
        /// the null marker. It first resolves stored type ids against the types found by
        /// GetBlurAssemblies, with typeOverrides redirecting a name key to another type. It then
        /// reads the type table and rebuilds the graph. On return the stream sits just past the
        /// type table, at the end of the serialized block, and the reader has been disposed with
        /// leaveOpen.
        /// </summary>
        public static object Deserialize(Stream stream, bool useSeparateThreadWithLargeStack = false, object userInfo = null, Dictionary<string, System.Type> typeOverrides = null)
        {
            // all of our blurry serialization will be z endian reversed if loaded on a big endian machine, so we'll just prevent it
            if (!BitConverter.IsLittleEndian)
                throw new InvalidOperationException($"BlurSerializer can only be used on Little Endian systems!");

            var serializer = new BlurSerializer(stream) { UserInfo = userInfo };
            serializer._loadedObjects = new List<IBlurSerializable>();

            serializer._loadedTypes = new List<System.Type>();
            serializer._schemaLookup = new Dictionary<System.Type, int>();
            serializer._schemasForRemovedTypes = new Dictionary<int, int>();
            serializer._constructorLookup = new Dictionary<System.Type, System.Reflection.ConstructorInfo>();
            serializer._br = new BinaryReader(stream, Utf8NoBom, leaveOpen: true);
            serializer._objectsToCallBackOnDeserialize = new List<IBlurSerializableWithCallback>();
            serializer._callbacks = new List<Action>();

            //this should be the first int!
            int key = serializer.ReadInt();
            // int.MaxValue as the first int marks a null root; otherwise the value read here is
            // the root's number, 0, and is not used further.
            if (key == int.MaxValue)
            {
                serializer._br.Dispose();
                return null;
            }


            // Dictionary.Add throws ArgumentException if two scanned types carry the same
            // attribute id.
            serializer._serializableTypes = new Dictionary<int, System.Type>();
            {
                var types = GetBlurAssemblies();
                foreach (var assemb in types)
                {
                    foreach (var typ in assemb.GetTypes())
                    {
                        var att = (BlurAttribute)Attribute.GetCustomAttribute(typ, typeof(BlurAttribute));
                        if (att != null)
                            serializer._serializableTypes.Add(att.Id, typ);
                    }
                }
            }

            if (typeOverrides != null)
            {
                foreach (var kvp in typeOverrides)
                {
                    // Override keys are hashed with BlurAttribute.HashKey, so each must be the
                    // string that produces the stored id; the mapped type replaces the scanned one
                    // or adds a new entry.
                    int id = BlurAttribute.HashKey(kvp.Key);
                    var t = kvp.Value;
                    serializer._serializableTypes[id] = t;
                }
            }

            long typesStartPos, headerStartPos;
            typesStartPos = serializer.ReadLong();
            headerStartPos = serializer.ReadLong();
            // Zero or long.MinValue in either position means the placeholders were never patched,
            // as after a write that threw before finishing, or that the data is not of this form;
            // the load is refused.
            if (typesStartPos == long.MinValue || typesStartPos == 0 || headerStartPos == long.MinValue || headerStartPos == 0)
            {
                serializer._br.Dispose();
                throw new System.IO.FileLoadException();
            }

            // Remembered so the object data, which starts right after the two positions, can be
            // read once the table has been read.
            long thEndPos = stream.Position;

            //now read the type header
            stream.Position = typesStartPos;
            // Each pass reads one entry; the loop relies on the entries ending exactly at
            // headerStartPos.
            while (stream.Position < headerStartPos)
            {
                int typeKey = serializer.ReadInt();
                var schema = serializer.ReadInt();
                // Known ids resolve to a type, closed over its stored arguments when it is
                // generic.
                bool exists = serializer._serializableTypes.TryGetValue(typeKey, out System.Type t);
                if (exists)
                {
                    t = serializer.ReadNestedTypeInfo(t, serializer._serializableTypes);
                    serializer._schemaLookup.Add(t, schema);
                }
                else
                {
                    // Unknown ids still have their argument bytes consumed, and their schema is
                    // kept under the raw id so GetSavedSchema(string) can report it.
                    serializer.ReadNestedTypeInfo(null, null);
                    serializer._schemasForRemovedTypes[typeKey] = schema;
                }
                // Added even when t is null, so indices keep matching the writer's table.
                serializer._loadedTypes.Add(t);
            }

            // Back to the root's data, just after the two position longs.
            stream.Position = thEndPos;

            object retObject = null;
            if (useSeparateThreadWithLargeStack)
            {
                //we have a deeply nested structure that will blow the stack for very large documents on a separate thread that lets us up the stack size
                Exception otherThreadException = null;
                var waiter = new ManualResetEvent(false);
                int stackSizeInt = defaultStackSize;
                DevFlags.GetValueAsInt(DevFlags.Flags.SERIALIZATION_STACK_SIZE, ref stackSizeInt);

                // Same worker pattern as Serialize. headerStartPos is passed boxed because
                // ParameterizedThreadStart takes an object, which is why LoadRootObject takes an
                // object too.
                var theThread = new Thread(new ParameterizedThreadStart((ep) =>
                {
                    try
                    {
                        retObject = serializer.LoadRootObject(ep);
                    }
                    catch (Exception ex)
                    {
                        otherThreadException = ex;
                    }
                    finally
                    {
                        waiter.Set();
                    }
                }), stackSizeInt);

                theThread.Start(headerStartPos);
                waiter.WaitOne();
                if (otherThreadException != null)
                    throw otherThreadException;
            }
            else
            {
                retObject = serializer.LoadRootObject(headerStartPos);
            }
            // Leaves the caller's stream just past the whole serialized block.
            stream.Position = headerStartPos;
            serializer._br.Dispose();
            return retObject;
        }

        /// <summary>
        /// Reads the root with type index 0, then runs OnGraphDeserialized on every collected
        /// object in creation order, then the OnDeserializationComplete actions. Callbacks run only
        /// after the whole graph exists, so they can follow references to objects that were still
        /// being constructed while constructors ran.
        /// </summary>
        private object LoadRootObject(object endPos)
        {
            long locInStreamToRestore = (long)endPos;
            // The root's number was already consumed by Deserialize, so the root goes straight to
            // DeserializeObjectOfType without ReadObject's key and type index.
            var retObject = DeserializeObjectOfType(_loadedTypes[0]);
            foreach (var deserialized in _objectsToCallBackOnDeserialize)
            {
                deserialized.OnGraphDeserialized(this);
            }
            foreach (var callback in _callbacks)
            {
                callback();
            }
            // Moves back to the end of the type table, which lies past all object data.
            _stream.Position = locInStreamToRestore;
            return retObject;
        }

        /// <summary>
        /// Creates the object without running any constructor and records it. It then runs the
        /// type's non-public constructor that takes a BlurSerializer on that same instance, and
        /// that constructor reads the object's fields. Recording first matters: in a cycle, a
        /// back-reference to this object met while its own constructor is still reading resolves to
        /// this same instance. The constructor is looked up once per type and cached; a type
        /// without one throws BlurSerializerMissingConstructorException.
        /// </summary>
        private object DeserializeObjectOfType(System.Type obType)
        {
            // We create an uninitialized object and make sure the next one handed out is this object
            IBlurSerializable ob = (IBlurSerializable)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(obType);
            // Must come before the constructor call, so the object's position in _loadedObjects
            // matches the number the writer gave it before writing its contents.
            _loadedObjects.Add(ob);
            // Collected now, but called back only after the whole graph is read.
            if (ob is IBlurSerializableWithCallback iBlurSerWCall)
                _objectsToCallBackOnDeserialize.Add(iBlurSerWCall);


            System.Reflection.ConstructorInfo constructor;
            if (_constructorLookup.ContainsKey(obType))
            {
                constructor = _constructorLookup[obType];
            }
            else
            {
                // We then deserialize in the objects serialized with that object.
                constructor = obType.GetConstructor(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(BlurSerializer) }, null);
                if (constructor == null)
                    throw new BlurSerializerMissingConstructorException(obType.Name);
                _constructorLookup.Add(obType, constructor);
            }
            // Invoking the ConstructorInfo with a target runs the constructor body on the existing
            // instance instead of allocating a new one.
            constructor.Invoke(ob, new object[] { this });
            return ob;
        }


        /// <summary>
        /// Schema version the stream recorded for T, or -1 when T was not in the stored table. The
        /// lookup uses the static type T; the argument's value and runtime type play no part.
        /// </summary>
        public int GetSavedSchema<T>(T a)
        {
            System.Type key = typeof(T);
            if (!_schemaLookup.ContainsKey(key))
                return -1;
            return _schemaLookup[key];
        }

        /// <summary>
        /// Same lookup for a type known only at run time; for a generic type, pass the closed type,
        /// since the table is keyed that way.
        /// </summary>
        public int GetSavedSchema(System.Type t)
        {
            if (!_schemaLookup.ContainsKey(t))
                return -1;
            return _schemaLookup[t];
        }

        /// <summary>
        /// Looks up by the attribute's name key. If the hashed id maps to no known type, it returns
        /// the schema saved for that id as a removed type, or -1 when the id was not stored either.
        /// Otherwise it returns the schema of the mapped type, or -1 when that type was absent from
        /// the stream.
        /// </summary>
        public int GetSavedSchema(string blurkey)
        {
            var key = BlurAttribute.HashKey(blurkey);
            if (!_serializableTypes.TryGetValue(key, out System.Type t))
            {
                bool found = _schemasForRemovedTypes.TryGetValue(key, out int removedSchema);
                return found ? removedSchema : -1;
            }
            return _schemaLookup.TryGetValue(t, out int schema) ? schema : -1;
        }


        // Cannot be constrained due to the native being both structual and blurry!
        public void WriteStream(FileStream stream)
        {
            // Writes the file's total length as a long, then copies from the file's current
            // position, so the two agree only when the file is at its start; ReadToStream reads
            // this back.
            _bw.Write(stream.Length);
            stream.CopyTo(_stream);
        }

        /// <summary>
        /// Reads a length-prefixed byte block written by WriteStream. It either copies the block to
        /// stream or, when stream is null, skips it by moving the position. The length is rejected
        /// if it is negative or, on a seekable stream, longer than what remains.
        /// </summary>
        public void ReadToStream(Stream stream /* null to skip*/)
        {
            long length = _br.ReadInt64();
            if (length < 0 || (_stream.CanSeek && length > _stream.Length - _stream.Position))
                throw new SerializationException($"Invalid stream length {length} in serialized data.");
            if (stream is null)
            {
                _stream.Position += length;
            }
            else
            {
                byte[] data = new byte[1024];
                long read = 0;
                // Whole 1024-byte chunks come first, then the remainder: a length of 2500 copies
                // two full chunks (2048 bytes) and then 452 bytes.
                while (read + 1024 <= length)
                {
                    // ReadAtLeast with a minimum equal to the buffer size fills the whole buffer
                    // or throws EndOfStreamException, so exactly 1024 bytes are copied on each
                    // pass.
                    read += _stream.ReadAtLeast(data, 1024);
                    stream.Write(data, 0, 1024);
                }
                int remainingBytes = (int)(length - read);
                if (remainingBytes > 0)
                {
                    _stream.ReadExactly(data, 0, remainingBytes);
                    stream.Write(data, 0, remainingBytes);
                }
            }
        }

        /// <summary>
        /// Writes the element count, or -1 for null, then each element's raw bytes in native
        /// little-endian order; ReadArray&lt;T&gt; is the counterpart.
        /// </summary>
        public void Write<T>(T[] array) where T : unmanaged
        {
            if (array == null)
                Write(-1);
            else
            {
                this.Write(array.Length);
                foreach (T t in array)
                    this.Write<T>(t);
            }
        }

        /// <summary>
        /// Reads a count written before a collection and checks it before anything is allocated. -1
        /// is the null marker and is passed back as is. Any other negative value throws
        /// SerializationException, and so does, on a seekable stream, a count whose minimum size
        /// (count * elementSize) exceeds the bytes left. For an int list elementSize is 4, so 10
        /// elements need at least 40 bytes remaining. The product is computed in long, so large
        /// counts cannot wrap.
        /// </summary>
        private int ReadCount(int elementSize)
        {
            int length = ReadInt();
            if (length == -1)
                return -1;
            if (length < 0 || (_stream.CanSeek && (long)length * elementSize > _stream.Length - _stream.Position))
                throw new SerializationException($"Invalid element count {length} in serialized data.");
            return length;
        }

        /// <summary>
        /// Counterpart of Write&lt;T&gt;(T[]); each element is read into _buffer and reinterpreted
        /// as T.
        /// </summary>
        public unsafe T[] ReadArray<T>() where T : unmanaged
        {
            int length = this.ReadCount(sizeof(T));
            if (length == -1) return null;
            var ret = new T[length];
            for (int i = 0; i < length; i++)
            {
                _stream.Read(_buffer, 0, sizeof(T));
                T val;
                fixed (byte* p = _buffer)
                {
                    val = *((T*)p);
                }
                ret[i] = val;
            }
            return ret;
        }

        /// <summary>
        /// Writes GetLength(0) and GetLength(1), then the whole array as one raw block copied from
        /// pinned memory. Multidimensional arrays are stored with the last index varying fastest,
        /// so a [3,4] int array becomes 48 bytes in [0,0], [0,1], … order. A null array writes only
        /// -1.
        /// </summary>
        public unsafe void Write<T>(T[,] array2D) where T : unmanaged
        {
            if (array2D is null)
            {
                Write(-1);
                return;
            }
            int width = array2D.GetLength(0);
            int height = array2D.GetLength(1);
            Write(width);
            Write(height);
            int totalBytes = array2D.Length * sizeof(T);
            // Pinning stops the garbage collector from moving the array while its address is read
            // through the unmanaged stream.
            var handle = GCHandle.Alloc(array2D, GCHandleType.Pinned);
            var ptr = handle.AddrOfPinnedObject();
            using (var ums = new UnmanagedMemoryStream((byte*)ptr.ToPointer(), totalBytes))
            {
                ums.CopyTo(_stream);
            }
            handle.Free();
        }

        /// <summary>
        /// Counterpart of the 2D Write: -1 as the first dimension means null, and no second
        /// dimension follows. The byte total uses checked arithmetic, so dimensions whose product
        /// overflows int throw OverflowException. On a seekable stream, a total larger than what
        /// remains is refused before allocating.
        /// </summary>
        public unsafe T[,] Read2DArray<T>() where T : unmanaged
        {
            int x = this.Read<int>();
            if (x == -1) return null;
            int y = this.Read<int>();
            if (x < 0 || y < 0)
                throw new SerializationException($"Invalid array dimensions {x}x{y} in serialized data.");
            int totalBytes = checked(sizeof(T) * x * y);
            if (_stream.CanSeek && totalBytes > _stream.Length - _stream.Position)
                throw new SerializationException($"Invalid array dimensions {x}x{y} in serialized data.");
            var ret = new T[x, y];
            byte[] bytes = new byte[totalBytes];
            _stream.Read(bytes, 0, totalBytes);

            // The bytes are copied into the pinned array in one block, which restores the element
            // order the writer used.
            GCHandle pinnedData = GCHandle.Alloc(ret, GCHandleType.Pinned);
            IntPtr dataPointer = pinnedData.AddrOfPinnedObject();
            Marshal.Copy(bytes, 0, dataPointer, totalBytes);
            pinnedData.Free();
            return ret;
        }

        /// <summary>
        /// Count or -1, then each string with its presence byte, so null elements survive the round
        /// trip; ReadStringArray reads it back.
        /// </summary>
        public void WriteStringArray(string[] strArray)
        {
            if (strArray == null)
                this.Write(-1);
            else
            {
                this.Write(strArray.Length);
                foreach (string s in strArray)
                    this.Write(s);
            }
        }

        public string[] ReadStringArray()
        {
            // Each string takes at least its presence byte, hence the minimum element size of 1.
            int length = this.ReadCount(1);
            if (length == -1) return null;
            var ret = new string[length];
            for (int i = 0; i < length; i++)
                ret[i] = this.ReadString();
            return ret;
        }

        /// <summary>
        /// Count or -1, then each element through Write(object), so elements may be null, shared or
        /// back-references; ReadObjectArray reads it back.
        /// </summary>
        public void WriteObjectArray<T>(T[] obArray) where T : IBlurSerializable
        {
            if (obArray == null)
                Write(-1);
            else
            {
                this.Write(obArray.Length);
                for (int i = 0; i < obArray.Length; i++)
                {
                    this.Write(obArray[i]);
                }
            }
        }

        /// <summary>
        /// Casts each object read to T, so a stored element of another type throws
        /// InvalidCastException.
        /// </summary>
        public T[] ReadObjectArray<T>() where T : IBlurSerializable
        {
            int length = ReadCount(1);
            if (length == -1) return null;
            var ret = new T[length];
            for (int i = 0; i < length; i++)
                ret[i] = (T)this.ReadObject();
            return ret;
        }

        /// <summary>
        /// Count or -1, then for each element a bool flag and, when the flag is set, the raw value;
        /// ReadNullableArray reads it back.
        /// </summary>
        public void WriteNullableArray<T>(Nullable<T>[] nullableArray) where T : unmanaged
        {
            if (nullableArray == null)
                this.Write(-1);
            else
            {
                this.Write(nullableArray.Length);
                for (int i = 0; i < nullableArray.Length; i++)
                {
                    this.Write(nullableArray[i]);
                }
            }
        }

        public Nullable<T>[] ReadNullableArray<T>() where T : unmanaged
        {
            int length = this.ReadCount(1);
            if (length == -1) return null;
            var ret = new Nullable<T>[length];
            for (int i = 0; i < length; i++)
            {
                ret[i] = this.ReadNullable<T>();
            }
            return ret;
        }

        #region write/read primitives
        /// <summary>
        /// Thin wrappers over BinaryReader and BinaryWriter, so object code only needs this class;
        /// values are little-endian, which Serialize and Deserialize require of the machine.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool ReadBool()
        {
            return _br.ReadBoolean();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Write(bool val)
        {
            _bw.Write(val);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte ReadByte()
        {
            return _br.ReadByte();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Write(byte val)
        {
            _bw.Write(val);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sbyte ReadSByte()
        {
            return _br.ReadSByte();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Write(sbyte val)
        {
            _bw.Write(val);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public char ReadChar()
        {
            return _br.ReadChar();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Write(char val)
        {
            _bw.Write(val);
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public decimal ReadDecimal()
        {
            return _br.ReadDecimal();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Write(decimal val)
        {
            _bw.Write(val);
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public double ReadDouble()
        {
            return _br.ReadDouble();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Write(double val)
        {
            _bw.Write(val);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public float ReadFloat()
        {
            return _br.ReadSingle();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Write(float val)
        {
            _bw.Write(val);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int ReadInt()
        {
            return _br.ReadInt32();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Write(int val)
        {
            _bw.Write(val);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public uint ReadUInt()
        {
            return _br.ReadUInt32();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Write(uint val)
        {
            _bw.Write(val);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public long ReadLong()
        {
            return _br.ReadInt64();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Write(long val)
        {
            _bw.Write(val);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ulong ReadULong()
        {
            return _br.ReadUInt64();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Write(ulong val)
        {
            _bw.Write(val);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public short ReadShort()
        {
            return _br.ReadInt16();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Write(short val)
        {
            _bw.Write(val);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ushort ReadUShort()
        {
            return _br.ReadUInt16();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Write(ushort val)
        {
            _bw.Write(val);
        }

        /// <summary>
        /// A leading 0 byte means null; any other value is followed by BinaryWriter's
        /// length-prefixed string. An empty string therefore comes back empty, not null.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public string ReadString()
        {
            int type = _br.ReadByte();
            if (type > 0)
                return _br.ReadString();
            return null;
        }

        /// <summary>
        /// BinaryWriter cannot write a null string, so a presence byte comes first and only
        /// non-null values follow it.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Write(string val)
        {
            if (val == null)
            {
                //write nothin
                _bw.Write((byte)0);
            }
            else
            {
                _bw.Write((byte)1);
                _bw.Write(val);
            }
        }

        /// <summary>
        /// Copies the value's raw bytes into _buffer and writes sizeof(T) of them straight to the
        /// stream, bypassing _bw; on a little-endian machine an int 1 goes out as 01 00 00 00.
        /// Non-generic overloads such as Write(int) win overload resolution for the types they
        /// cover.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public unsafe void Write<T>(T value) where T : unmanaged
        {
            fixed (byte* p = _buffer)
            {
                *((T*)p) = value;
            }
            _stream.Write(_buffer, 0, sizeof(T));
        }

        /// <summary>
        /// Counterpart of Write&lt;T&gt;: reads sizeof(T) bytes into _buffer and reinterprets them
        /// as T.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public unsafe T Read<T>() where T : unmanaged
        {
            _stream.Read(_buffer, 0, sizeof(T));
            T val;
            fixed (byte* p = _buffer)
            {
                val = *(T*)p;
            }
            return val;
        }

        /// <summary>
        /// A bool flag, then the raw value only when it is present, so a null costs one byte.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Write<T>(Nullable<T> nullableValue) where T : unmanaged
        {
            Write(nullableValue.HasValue);
            if (nullableValue.HasValue)
                this.Write<T>(nullableValue.Value);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Nullable<T> ReadNullable<T>() where T : unmanaged
        {
            return ReadBool() == true ? new Nullable<T>(this.Read<T>()) : null;
        }
        #endregion

        #region write/read IBlurSerializable
        /// <summary>
        /// This is the standard write method that user objects should use for writing/serializing objects
        /// </summary>
        /// <param name="ob"></param>
        public void Write(object ob)
        {
            // Record form: int.MaxValue for null; -n for an object already written as number n (0
            // for the root); otherwise the new number, the type-table index, and then the object's
            // own Serialize output. Numbers come from ObjectIDGenerator identity, so the same
            // instance reached twice is stored once.
            if (ob == null)
            {
                this.Write(int.MaxValue);
            }
            else
            {
                // Anything that is not IBlurSerializable is refused; strings, primitives and
                // collections have their own overloads.
                if (!(ob is IBlurSerializable ibs))
                    throw new InvalidOperationException($"Cannot BlurSerialize an object of type {ob.GetType()}");

                // A hit means this instance was already written, either in full or, in a cycle,
                // while its own contents are still being written, so only its number goes out.
                if (_objectLookup.TryGetValue(_idGenerator.GetId(ibs, out _), out int key))
                {
                    // Write something to indicate this is an old object.
                    Write(-key);
                }
                else
                {
                    // Write the new object ID.
                    Write(_objectIndex);

                    // Add the new object and ID.
                    _objectLookup.Add(_idGenerator.GetId(ibs, out _), _objectIndex++);

                    // Write the object type
                    var t = ob.GetType();
                    // A known type writes its index. A new type writes _typeIndex before
                    // RegisterNewTypes, because RegisterNewTypes gives the object's own type
                    // exactly that index before moving on to its bases.
                    if (_typeLookup.TryGetValue(t, out TypeInfo typeInfo))
                        Write(typeInfo.Index);
                    else
                    {
                        Write(_typeIndex);
                        RegisterNewTypes(t);
                    }

                    // Serialize the new object.
                    ibs.Serialize(this);
                }
            }
        }

        /// <summary>
        /// Counterpart of Write(object). Records are read in the order they were written, so a
        /// positive key is always the next number and is not stored; the object simply becomes the
        /// next entry of _loadedObjects.
        /// </summary>
        public object ReadObject()
        {
            int key = this.ReadInt();

            if (key == int.MaxValue)
                return null;

            // A key of 0 or below points back to an object already created, the root being 0; for
            // example -5 returns _loadedObjects[5].
            if (key <= 0) //some shenanigans to preserve resolvability of deserialized object references
                return _loadedObjects[-key];

            var typeIndex = this.ReadInt();

            // An index past the table means the record and the type table disagree.
            if (typeIndex >= _loadedTypes.Count)
                throw new InvalidOperationException();

            var obType = _loadedTypes[typeIndex];
            return DeserializeObjectOfType(obType);
        }

        #endregion

        #region write/read Dictionaries
        /// <summary>
        /// Count or -1, then each key and value as raw bytes in the dictionary's enumeration order;
        /// ReadDictionary reads it back into a new Dictionary.
        /// </summary>
        public void Write<TKey, TValue>(IDictionary<TKey, TValue> dic)
            where TKey : unmanaged
            where TValue : unmanaged
        {
            if (dic == null) { Write(-1); return; }
            this.Write(dic.Count);
            foreach (KeyValuePair<TKey, TValue> kvp in dic)
            {
                this.Write<TKey>(kvp.Key);
                this.Write<TValue>(kvp.Value);
            }
        }

        /// <summary>
        /// Dictionary.Add throws on a repeated key; a stream written from a dictionary holds each
        /// key once.
        /// </summary>
        public Dictionary<TKey, TValue> ReadDictionary<TKey, TValue>()
            where TKey : unmanaged
            where TValue : unmanaged
        {
            int length = this.Read<int>();
            if (length == -1) return null;
            var ret = new Dictionary<TKey, TValue>();
            for (int i = 0; i < length; i++)
            {
                TKey key = this.Read<TKey>();
                TValue val = this.Read<TValue>();
                ret.Add(key, val);
            }
            return ret;
        }

        /// <summary>
        /// Reads raw keys and values through ReadObject, the layout of WriteDictionaryValueOb and
        /// of WriteDictionaryUnmanagedClass when values are not strings.
        /// </summary>
        public Dictionary<TKey, TValue> ReadDictionaryUnmanagedClass<TKey, TValue>()
            where TKey : unmanaged
            where TValue : class
        {
            int length = this.Read<int>();
            if (length == -1) return null;
            var ret = new Dictionary<TKey, TValue>();
            for (int i = 0; i < length; i++)
            {
                TKey key = this.Read<TKey>();
                TValue val = (TValue)ReadObject();
                ret.Add(key, val);
            }
            return ret;
        }

        /// <summary>
        /// Count or -1, then each key raw and each value either as a presence-prefixed string, when
        /// TValue is string, or through Write(object) otherwise. The reader must match the branch:
        /// ReadDictionaryUnmanagedClass handles only the object-value form, while
        /// ReadGarsaliaThreadSafeDictionaryValueOb handles both.
        /// </summary>
        public void WriteDictionaryUnmanagedClass<TKey, TValue>(IDictionary<TKey, TValue> dic)
            where TKey : unmanaged
            where TValue : class
        {
            if (dic == null) { Write(-1); return; }

            this.Write(dic.Count);
            var keytype = typeof(TKey);
            var valtype = typeof(TValue);
            if (keytype == typeof(string))
            {
                if (valtype == typeof(string))
                {
                    foreach (KeyValuePair<TKey, TValue> kvp in dic)
                    {
                        this.Write((string)(object)(kvp.Key));
                        this.Write((string)(object)(kvp.Value));
                    }
                }
                else
                {
                    foreach (KeyValuePair<TKey, TValue> kvp in dic)
                    {
                        this.Write((string)(object)(kvp.Key));
                        this.Write(kvp.Value);
                    }
                }
            }
            else
            {
                if (valtype == typeof(string))
                {
                    foreach (KeyValuePair<TKey, TValue> kvp in dic)
                    {
                        this.Write<TKey>(kvp.Key);
                        this.Write((string)(object)(kvp.Value));
                    }
                }
                else
                {
                    foreach (KeyValuePair<TKey, TValue> kvp in dic)
                    {
                        this.Write<TKey>(kvp.Key);
                        this.Write(kvp.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Count or -1, then pairs whose key and value are each written as a presence-prefixed
        /// string when their type is string, or through Write(object) otherwise. This gives four
        /// fixed layouts, chosen once from TKey and TValue. ReadGarsaliaThreadSafeDictionaryObOb
        /// decodes all four; ReadDictionaryObOb and ReadDictionaryStringOb each decode one.
        /// </summary>
        public void WriteDictionaryObOb<TKey, TValue>(IDictionary<TKey, TValue> dic)
            where TKey : class
            where TValue : class
        {
            if (dic == null) { Write(-1); return; }
            this.Write(dic.Count);
            var keytype = typeof(TKey);
            var valtype = typeof(TValue);
            if (keytype == typeof(string))
            {
                if (valtype == typeof(string))
                {
                    foreach (KeyValuePair<TKey, TValue> kvp in dic)
                    {
                        this.Write((string)(object)(kvp.Key));
                        this.Write((string)(object)(kvp.Value));
                    }
                }
                else
                {
                    foreach (KeyValuePair<TKey, TValue> kvp in dic)
                    {
                        this.Write((string)(object)(kvp.Key));
                        this.Write(kvp.Value);
                    }
                }
            }
            else
            {
                if (valtype == typeof(string))
                {
                    foreach (KeyValuePair<TKey, TValue> kvp in dic)
                    {
                        this.Write(kvp.Key);
                        this.Write((string)(object)(kvp.Value));
                    }
                }
                else
                {
                    foreach (KeyValuePair<TKey, TValue> kvp in dic)
                    {
                        this.Write(kvp.Key);
                        this.Write(kvp.Value);
                    }
                }
            }
        }


        /// <summary>
        /// Keys and values both go through ReadObject, matching only the layout WriteDictionaryObOb
        /// uses when neither type is string.
        /// </summary>
        public Dictionary<TKey, TValue> ReadDictionaryObOb<TKey, TValue>()
            where TKey : IBlurSerializable
            where TValue : IBlurSerializable
        {
            int length = this.Read<int>();
            if (length == -1) return null;
            var ret = new Dictionary<TKey, TValue>();
            for (int i = 0; i < length; i++)
            {
                TKey key = (TKey)this.ReadObject();
                TValue val = (TValue)this.ReadObject();
                ret.Add(key, val);
            }
            return ret;
        }

        /// <summary>
        /// String keys with object values use WriteDictionaryObOb's string-key branch;
        /// ReadDictionaryStringOb reads it back.
        /// </summary>
        public void WriteDictionaryStringOb<TValue>(IDictionary<string, TValue> dic)
            where TValue : class
        {
            this.WriteDictionaryObOb(dic);
        }
        public Dictionary<string, TValue> ReadDictionaryStringOb<TValue>()
            where TValue : IBlurSerializable
        {
            int length = this.Read<int>();
            if (length == -1) return null;
            var ret = new Dictionary<string, TValue>();
            for (int i = 0; i < length; i++)
            {
                string key = this.ReadString();
                TValue val = (TValue)this.ReadObject();
                ret.Add(key, val);
            }
            return ret;
        }

        /// <summary>
        /// Picks the same branch as WriteDictionaryObOb from TKey and TValue, so data written there
        /// with the same type arguments decodes here.
        /// </summary>
        public GarsaliaThreadSafeDictionary<TKey, TValue> ReadGarsaliaThreadSafeDictionaryObOb<TKey, TValue>()
            where TKey : class
            where TValue : class
        {
            int length = this.Read<int>();
            if (length == -1) return null;
            var ret = new GarsaliaThreadSafeDictionary<TKey, TValue>();




            var keytype = typeof(TKey);
            var valtype = typeof(TValue);
            if (keytype == typeof(string))
            {
                if (valtype == typeof(string))
                {
                    for (int i = 0; i < length; i++)
                    {
                        TKey key = (TKey)(object)this.ReadString();
                        TValue val = (TValue)(object)this.ReadString();
                        ret.Add(key, val);
                    }
                }
                else
                {
                    for (int i = 0; i < length; i++)
                    {
                        TKey key = (TKey)(object)this.ReadString();
                        TValue val = (TValue)this.ReadObject();
                        ret.Add(key, val);
                    }
                }
            }
            else
            {
                if (valtype == typeof(string))
                {
                    for (int i = 0; i < length; i++)
                    {
                        TKey key = (TKey)this.ReadObject();
                        TValue val = (TValue)(object)this.ReadString();
                        ret.Add(key, val);
                    }
                }
                else
                {
                    for (int i = 0; i < length; i++)
                    {
                        TKey key = (TKey)this.ReadObject();
                        TValue val = (TValue)this.ReadObject();
                        ret.Add(key, val);
                    }
                }
            }


            return ret;
        }

        public GarsaliaThreadSafeDictionary<TKey, TValue> ReadGarsaliaThreadSafeDictionaryValueOb<TKey, TValue>()
            where TKey : unmanaged
            where TValue : class
        {
            int length = this.Read<int>();
            if (length == -1) return null;
            var ret = new GarsaliaThreadSafeDictionary<TKey, TValue>();


            // The readers are chosen once before the loop. A string TValue is read as a
            // presence-prefixed string and any other value through ReadObject, matching
            // WriteDictionaryUnmanagedClass.
            bool specializeKey = typeof(TKey) == typeof(string);
            bool specializeVal = typeof(TValue) == typeof(string);
            var fnKey = specializeKey ? new Func<TKey>(() => (TKey)(object)ReadString()) : new Func<TKey>(Read<TKey>);
            var fnVal = specializeVal ? new Func<TValue>(() => (TValue)(object)ReadString()) : new Func<TValue>(() => (TValue)ReadObject());

            for (int i = 0; i < length; i++)
            {
                var key = fnKey();
                var val = fnVal();
                ret.Add(key, val);
            }
            return ret;
        }

        /// <summary>
        /// Counterpart of WriteDictionaryObValue: string keys are read as presence-prefixed
        /// strings, other keys through ReadObject, and values raw.
        /// </summary>
        public GarsaliaThreadSafeDictionary<TOb, TValue> ReadGarsaliaThreadSafeDictionaryObValue<TOb, TValue>()
            where TOb : class
            where TValue : unmanaged
        {
            int length = this.Read<int>();
            if (length == -1) return null;
            var ret = new GarsaliaThreadSafeDictionary<TOb, TValue>();


            var keytype = typeof(TOb);
            if (keytype == typeof(string))
            {
                for (int i = 0; i < length; i++)
                {
                    var key = (TOb)(object)this.ReadString();
                    var val = this.Read<TValue>();
                    ret.Add(key, val);
                }
            }
            else
            {
                for (int i = 0; i < length; i++)
                {
                    var key = (TOb)this.ReadObject();
                    var val = this.Read<TValue>();
                    ret.Add(key, val);
                }
            }
            return ret;
        }

        /// <summary>
        /// Keys raw, values through Write(object), so each value must be IBlurSerializable or null;
        /// ReadDictionaryValueOb and ReadDictionaryUnmanagedClass read it back.
        /// </summary>
        public void WriteDictionaryValueOb<TKey, TValue>(IDictionary<TKey, TValue> dic)
            where TKey : unmanaged
        {
            if (dic == null) { Write(-1); return; }
            this.Write(dic.Count);
            foreach (KeyValuePair<TKey, TValue> kvp in dic)
            {
                this.Write<TKey>(kvp.Key);
                this.Write(kvp.Value);
            }
        }

        /// <summary>
        /// TDictionary lets the caller choose the dictionary class, which needs a parameterless
        /// constructor. The null marker returns default(TDictionary), which is null for a class.
        /// </summary>
        public TDictionary ReadDictionaryValueOb<TDictionary, TKey, TValue>()
            where TDictionary : IDictionary<TKey, TValue>, new()
            where TKey : unmanaged
            where TValue : IBlurSerializable
        {
            int length = this.Read<int>();
            if (length == -1) return default(TDictionary);
            var ret = new TDictionary();
            for (int i = 0; i < length; i++)
            {
                TKey key = this.Read<TKey>();
                TValue val = (TValue)this.ReadObject();
                ret.Add(key, val);
            }
            return ret;
        }

        /// <summary>
        /// Keys go through the string or object form depending on TKey, and values are raw;
        /// ReadGarsaliaThreadSafeDictionaryObValue decodes both key forms, ReadDictionaryObValue
        /// only the object form.
        /// </summary>
        public void WriteDictionaryObValue<TKey, TValue>(IDictionary<TKey, TValue> dic)
            where TKey : class
            where TValue : unmanaged
        {
            if (dic == null) { Write(-1); return; }

            this.Write(dic.Count);
            var keytype = typeof(TKey);
            if (keytype == typeof(string))
            {
                foreach (KeyValuePair<TKey, TValue> kvp in dic)
                {
                    this.Write((string)(object)(kvp.Key));
                    this.Write(kvp.Value);
                }
            }
            else
            {
                foreach (KeyValuePair<TKey, TValue> kvp in dic)
                {
                    this.Write(kvp.Key);
                    this.Write(kvp.Value);
                }
            }
        }

        public Dictionary<TKey, TValue> ReadDictionaryObValue<TKey, TValue>()
            where TKey : IBlurSerializable
            where TValue : unmanaged
        {
            int length = this.Read<int>();
            if (length == -1) return null;
            var ret = new Dictionary<TKey, TValue>();
            for (int i = 0; i < length; i++)
            {
                TKey key = (TKey)this.ReadObject();
                TValue val = this.Read<TValue>();
                ret.Add(key, val);
            }
            return ret;
        }

        /// <summary>
        /// Each value goes through the nested-list Write, so a null inner list is stored as -1 and
        /// comes back null from ReadNestedList.
        /// </summary>
        public void WriteDictionaryValueNestedListOfValue<TKey, TValue>(IDictionary<TKey, List<List<TValue>>> dic)
            where TKey : unmanaged
            where TValue : unmanaged
        {
            if (dic == null) { Write(-1); return; }
            this.Write(dic.Count);
            foreach (KeyValuePair<TKey, List<List<TValue>>> kvp in dic)
            {
                this.Write(kvp.Key);
                this.Write(kvp.Value);
            }
        }

        /// <summary>
        /// The count is checked with ReadCount before it is used as the dictionary's capacity,
        /// since that number comes straight from the stream.
        /// </summary>
        public IDictionary<TKey, List<List<TValue>>> ReadDictionaryValueNestedListOfValue<TKey, TValue>()
            where TKey : unmanaged
            where TValue : unmanaged
        {
            int length = ReadCount(1);
            if (length == -1) return null;
            var ret = new Dictionary<TKey, List<List<TValue>>>(length);
            for (int i = 0; i < length; i++)
                ret.Add(this.Read<TKey>(), this.ReadNestedList<TValue>());
            return ret;
        }

        /// <summary>
        /// Each inner dictionary goes through the raw key/value dictionary Write and is read back
        /// by ReadDictionary.
        /// </summary>
        public void WriteDictionaryValueDictionaryValueValue<TKey, TValue1, TValue2>(IDictionary<TKey, Dictionary<TValue1, TValue2>> outerDictionary)
            where TKey : unmanaged
            where TValue1 : unmanaged
            where TValue2 : unmanaged
        {
            if (outerDictionary == null) { Write(-1); return; }
            this.Write(outerDictionary.Count);
            foreach (KeyValuePair<TKey, Dictionary<TValue1, TValue2>> kvp in outerDictionary)
            {
                this.Write(kvp.Key);
                this.Write(kvp.Value);
            }
        }

        public Dictionary<TKey, Dictionary<TValue1, TValue2>> ReadDictionaryValueDictionaryValueValue<TKey, TValue1, TValue2>()
            where TKey : unmanaged
            where TValue1 : unmanaged
            where TValue2 : unmanaged
        {
            int length = ReadCount(1);
            if (length == -1) return null;
            var ret = new Dictionary<TKey, Dictionary<TValue1, TValue2>>(length);
            for (int i = 0; i < length; i++)
                ret.Add(this.Read<TKey>(), this.ReadDictionary<TValue1, TValue2>());
            return ret;
        }

        /// <summary>
        /// Each list is written by the List overload as a count then raw elements, and read back by
        /// ReadList.
        /// </summary>
        public void WriteDictionaryValueListOfValue<TKey, TValue>(IDictionary<TKey, List<TValue>> dic)
            where TKey : unmanaged
            where TValue : unmanaged
        {
            if (dic == null) { Write(-1); return; }
            this.Write(dic.Count);
            foreach (KeyValuePair<TKey, List<TValue>> kvp in dic)
            {
                this.Write(kvp.Key);
                this.Write(kvp.Value);
            }
        }

        public Dictionary<TKey, List<TValue>> ReadDictionaryValueListOfValue<TKey, TValue>()
            where TKey : unmanaged
            where TValue : unmanaged
        {
            int length = ReadCount(1);
            if (length == -1) return null;
            var ret = new Dictionary<TKey, List<TValue>>(length);
            for (int i = 0; i < length; i++)
                ret.Add(this.Read<TKey>(), this.ReadList<TValue>());
            return ret;
        }

        /// <summary>
        /// Each set goes through the ICollection overload, as a count then raw elements;
        /// ReadHashSet reads it back.
        /// </summary>
        public void WriteDictionaryValueHashSetOfValue<TKey, TValue>(IDictionary<TKey, HashSet<TValue>> dic)
            where TKey : unmanaged
            where TValue : unmanaged
        {
            if (dic == null) { Write(-1); return; }
            this.Write(dic.Count);
            foreach (KeyValuePair<TKey, HashSet<TValue>> kvp in dic)
            {
                this.Write<TKey>(kvp.Key);
                this.Write(kvp.Value);
            }
        }

        public Dictionary<TKey, HashSet<TValue>> ReadDictionaryValueHashSetOfValue<TKey, TValue>()
            where TKey : unmanaged
            where TValue : unmanaged
        {
            int length = ReadCount(1);
            if (length == -1) return null;
            var ret = new Dictionary<TKey, HashSet<TValue>>(length);
            for (int i = 0; i < length; i++)
                ret.Add(this.Read<TKey>(), this.ReadHashSet<TValue>());
            return ret;
        }


        /// <summary>
        /// Keys raw, values as the four ARGB bytes written by Write(Color).
        /// </summary>
        public void WriteDictionaryValueColor<TKey>(IDictionary<TKey, System.Drawing.Color> dic)
            where TKey : unmanaged
        {
            if (dic == null) { Write(-1); return; }
            this.Write(dic.Count);
            foreach (KeyValuePair<TKey, System.Drawing.Color> kvp in dic)
            {
                Write(kvp.Key);
                Write(kvp.Value);
            }
        }

        /// <summary>
        /// Counterpart of WriteDictionaryValueColor; ReadColor reads the same four-byte order.
        /// </summary>
        public TDictionary ReadDictionaryValueColor<TDictionary, TKey>()
            where TDictionary : IDictionary<TKey, System.Drawing.Color>, new()
            where TKey : unmanaged
        {
            int length = this.Read<int>();
            if (length == -1) return default(TDictionary);
            var ret = new TDictionary();
            for (int i = 0; i < length; i++)
            {
                TKey key = this.Read<TKey>();
                var val = ReadColor();
                ret.Add(key, val);
            }
            return ret;
        }


        /// <summary>
        /// Keys go through Write(object), and each set through WriteObjects, which for strings
        /// writes a count then presence-prefixed strings; ReadStringHashSet reads that back.
        /// </summary>
        public void WriteDictionaryObHashsetOfString<TKey>(IDictionary<TKey, HashSet<string>> dic)
            where TKey : IBlurSerializable
        {
            if (dic == null) { Write(-1); return; }
            this.Write(dic.Count);
            foreach (KeyValuePair<TKey, HashSet<string>> kvp in dic)
            {
                this.Write(kvp.Key);
                this.WriteObjects(kvp.Value);
            }
        }

        public TDictionary ReadDictionaryObHashsetOfString<TDictionary, TKey>()
            where TDictionary : IDictionary<TKey, HashSet<string>>, new()
            where TKey : IBlurSerializable
        {
            int length = this.Read<int>();
            if (length == -1) return default(TDictionary);
            var ret = new TDictionary();
            for (int i = 0; i < length; i++)
            {
                TKey key = (TKey)this.ReadObject();
                HashSet<string> val = ReadStringHashSet();
                ret.Add(key, val);
            }
            return ret;
        }
        #endregion

        #region write/read lists
        /// <summary>
        /// Count or -1, then raw elements; ReadList and ReadGarsaliaThreadSafeList read it back.
        /// </summary>
        public void Write<TPrimitive>(List<TPrimitive> list) where TPrimitive : unmanaged
        {
            if (list == null) { Write(-1); return; }
            this.Write(list.Count);
            foreach (var item in list)
                this.Write<TPrimitive>(item);
        }

        /// <summary>
        /// The list is created with the checked count as its capacity, then filled one element at a
        /// time through _buffer.
        /// </summary>
        public unsafe List<TPrimitive> ReadList<TPrimitive>() where TPrimitive : unmanaged
        {
            int length = ReadCount(sizeof(TPrimitive));
            if (length == -1) return null;
            var list = new List<TPrimitive>(length);

            for (int i = 0; i < length; i++)
            {
                this._stream.Read(this._buffer, 0, sizeof(TPrimitive));
                TPrimitive val;
                fixed (byte* p = this._buffer)
                {
                    val = *((TPrimitive*)p);
                }
                list.Add(val);
            }
            return list;
        }

        /// <summary>
        /// Counterpart of WriteObjects: strings are read as presence-prefixed strings, every other
        /// class type through ReadObject.
        /// </summary>
        public List<T> ReadObjectList<T>() where T : class
        {
            int length = ReadCount(1);
            if (length == -1) return null;
            var list = new List<T>(length);
            var t = typeof(T);
            if (t == typeof(string))
            {
                for (int i = 0; i < length; i++)
                {
                    string text = ReadString();
                    list.Add((T)(object)text);
                }
            }
            else
            {
                for (int i = 0; i < length; i++)
                    list.Add((T)this.ReadObject());
            }
            return list;
        }

        /// <summary>
        /// Same layout as the List overload, so sets and other collections can be read back by
        /// ReadList or ReadHashSet.
        /// </summary>
        public void Write<TPrimitive>(ICollection<TPrimitive> collection) where TPrimitive : unmanaged
        {
            if (collection == null) { Write(-1); return; }
            this.Write(collection.Count);
            foreach (var item in collection)
                this.Write<TPrimitive>(item);
        }

        /// <summary>
        /// Count or -1, then four bytes per colour; ReadColorList reads it back.
        /// </summary>
        public void WriteColorList(ICollection<System.Drawing.Color> collection)
        {
            if (collection == null) { Write(-1); return; }
            this.Write(collection.Count);
            foreach (var item in collection)
                Write(item);
        }

        /// <summary>
        /// Count or -1, then each item as a presence-prefixed string when T is string, otherwise
        /// through Write(object).
        /// </summary>
        public void WriteObjects<T>(ICollection<T> collection) where T : class
        {
            if (collection == null) { Write(-1); return; }
            this.Write(collection.Count);
            var t = typeof(T);
            if (t == typeof(string))
            {
                foreach (var item in collection)
                    Write((string)(object)item);
            }
            else
            {
                foreach (var item in collection)
                    this.Write(item);
            }
        }

        /// <summary>
        /// Same layout as ReadObjectList, read into a GarsaliaThreadSafeList sized from the checked
        /// count.
        /// </summary>
        public GarsaliaThreadSafeList<T> ReadGarsaliaThreadSafeObjectList<T>()
            where T : class
        {
            int length = ReadCount(1);
            if (length == -1) return null;
            var list = new GarsaliaThreadSafeList<T>(length);
            var t = typeof(T);
            if (t == typeof(string))
            {
                for (int i = 0; i < length; i++)
                {
                    string text = ReadString();
                    list.Add((T)(object)text);
                }
            }
            else
            {
                for (int i = 0; i < length; i++)
                    list.Add((T)this.ReadObject());
            }
            return list;
        }

        /// <summary>
        /// Counterpart of WriteObjects for IBlurSerializable items, filling a
        /// GarsaliaThreadSafeHashSet.
        /// </summary>
        public GarsaliaThreadSafeHashSet<TBlur> ReadGarsaliaThreadSafeObjectHashSet<TBlur>()
             where TBlur : IBlurSerializable
        {
            int length = ReadInt();
            if (length == -1) return null;
            var ret = new GarsaliaThreadSafeHashSet<TBlur>();
            for (int i = 0; i < length; i++)
                ret.Add((TBlur)this.ReadObject());
            return ret;
        }

        /// <summary>
        /// Same layout as ReadList. Below 50 elements, each value is copied through _buffer. From
        /// 50 up, the whole block is read at once and copied into a pinned T array; for example,
        /// 100 doubles arrive as one 800-byte read.
        /// </summary>
        public unsafe GarsaliaThreadSafeList<TPrimitive> ReadGarsaliaThreadSafeList<TPrimitive>()
            where TPrimitive : unmanaged
        {
            int length = ReadCount(sizeof(TPrimitive));
            if (length == -1) return null;
            if (length < 50) //skip the array thing for a few elements
            {
                var list = new GarsaliaThreadSafeList<TPrimitive>(length);
                for (int i = 0; i < length; i++)
                {
                    this._stream.Read(this._buffer, 0, sizeof(TPrimitive));
                    TPrimitive val;
                    fixed (byte* p = this._buffer)
                    {
                        val = *((TPrimitive*)p);
                    }
                    list.Add(val);
                }
                return list;
            }
            else
            {
                // checked makes an overflowing byte total throw OverflowException instead of
                // wrapping.
                int totalBytes = checked(length * sizeof(TPrimitive));
                var arr = new byte[totalBytes];
                _stream.Read(arr, 0, totalBytes);

                var dataArr = new TPrimitive[length];
                GCHandle pinnedData = GCHandle.Alloc(dataArr, GCHandleType.Pinned);
                IntPtr dataPointer = pinnedData.AddrOfPinnedObject();
                Marshal.Copy(arr, 0, dataPointer, totalBytes);
                pinnedData.Free();
                return new GarsaliaThreadSafeList<TPrimitive>(dataArr);
            }
        }

        /// <summary>
        /// Same two paths as ReadGarsaliaThreadSafeList; a set holds each value once, so equal
        /// elements in the stream collapse into one.
        /// </summary>
        public unsafe HashSet<TPrimitive> ReadHashSet<TPrimitive>()
            where TPrimitive : unmanaged
        {
            int length = ReadCount(sizeof(TPrimitive));
            if (length == -1) return null;
            if (length < 50) //skip the array thing for a few elements
            {
                var set = new HashSet<TPrimitive>();
                for (int i = 0; i < length; i++)
                {
                    this._stream.Read(this._buffer, 0, sizeof(TPrimitive));
                    TPrimitive val;
                    fixed (byte* p = this._buffer)
                    {
                        val = *((TPrimitive*)p);
                    }
                    set.Add(val);
                }
                return set;
            }
            else
            {
                int totalBytes = checked(length * sizeof(TPrimitive));
                var arr = new byte[totalBytes];
                _stream.Read(arr, 0, totalBytes);

                var dataArr = new TPrimitive[length];
                GCHandle pinnedData = GCHandle.Alloc(dataArr, GCHandleType.Pinned);
                IntPtr dataPointer = pinnedData.AddrOfPinnedObject();
                Marshal.Copy(arr, 0, dataPointer, totalBytes);
                pinnedData.Free();
                return new HashSet<TPrimitive>(dataArr);
            }
        }

        /// <summary>
        /// Counterpart of WriteObjects for IBlurSerializable items, filled into a HashSet; an
        /// instance reached twice through a back-reference is the same object and is added once.
        /// </summary>
        public HashSet<TBlur> ReadObjectHashSet<TBlur>()
             where TBlur : IBlurSerializable
        {
            int length = ReadInt();
            if (length == -1) return null;
            var ret = new HashSet<TBlur>();
            for (int i = 0; i < length; i++)
                ret.Add((TBlur)this.ReadObject());
            return ret;
        }

        /// <summary>
        /// Counterpart of WriteObjects&lt;string&gt;; a null element is kept as a null entry of the
        /// set.
        /// </summary>
        public HashSet<string> ReadStringHashSet()
        {
            int length = ReadInt();
            if (length == -1) return null;
            var ret = new HashSet<string>();
            for (int i = 0; i < length; i++)
                ret.Add(ReadString());
            return ret;
        }


        /// <summary>
        /// Count or -1, then each element as a flag plus an optional raw value through the Nullable
        /// Write; ReadNullableList reads it back.
        /// </summary>
        public void WriteNullableList<T>(List<Nullable<T>> list) where T : unmanaged
        {
            if (list == null) { Write(-1); return; }
            this.Write(list.Count);
            foreach (var item in list)
                this.Write<T>(item);
        }

        public List<Nullable<T>> ReadNullableList<T>() where T : unmanaged
        {
            int length = ReadCount(1);
            if (length == -1) return null;
            var list = new List<Nullable<T>>(length);
            for (int i = 0; i < length; i++)
                list.Add(this.ReadNullable<T>());
            return list;
        }


        /// <summary>
        /// Count or -1, then each inner list through WriteObjects, so a null inner list is stored
        /// as -1.
        /// </summary>
        public void WriteNestedObjectList<T>(List<List<T>> nestedList) where T : class
        {
            if (nestedList == null) { Write(-1); return; }
            this.Write(nestedList.Count);
            foreach (var list in nestedList)
            {
                this.WriteObjects(list);
            }
        }

        /// <summary>
        /// Counterpart of WriteNestedObjectList; each inner list comes back through ReadObjectList,
        /// null inner lists included.
        /// </summary>
        public List<List<T>> ReadNestedObjectList<T>()
            where T : class
        {
            int len = this.Read<int>();
            if (len == -1) return null;
            var list = new List<List<T>>();
            for (int i = 0; i < len; i++)
                list.Add(this.ReadObjectList<T>());
            return list;
        }
        #endregion

        #region nested list generics
        /// <summary>
        /// Count or -1, then each inner list through the List overload.
        /// </summary>
        public void Write<T>(List<List<T>> nestedList) where T : unmanaged
        {
            if (nestedList == null) { Write(-1); return; }
            this.Write(nestedList.Count);
            foreach (var list in nestedList)
            {
                this.Write<T>(list);
            }
        }

        /// <summary>
        /// Four bytes per colour is the minimum size passed to ReadCount.
        /// </summary>
        public List<Color> ReadColorList()
        {
            int length = ReadCount(4);
            if (length == -1) return null;
            var list = new List<Color>(length);
            for (int i = 0; i < length; i++)
                list.Add(ReadColor());
            return list;
        }

        /// <summary>
        /// Counterpart of the nested-list Write; each inner list comes back through ReadList, so a
        /// stored -1 gives a null entry.
        /// </summary>
        public List<List<T>> ReadNestedList<T>() where T : unmanaged
        {
            int len = this.Read<int>();
            if (len == -1) return null;
            var list = new List<List<T>>();
            for (int i = 0; i < len; i++)
                list.Add(this.ReadList<T>());
            return list;
        }

        #endregion

        #region write/read colors
        /// <summary>
        /// Alpha first, then red, green and blue, one byte each. Only these four channels are
        /// stored, so a named colour comes back as a plain ARGB value.
        /// </summary>
        public void Write(Color color)
        {
            Write(color.A);
            Write(color.R);
            Write(color.G);
            Write(color.B);
        }

        /// <summary>
        /// C# evaluates arguments left to right, so the four ReadByte calls take A, R, G and B in
        /// the order Write(Color) stored them, matching FromArgb(alpha, red, green, blue).
        /// </summary>
        public Color ReadColor()
        {
            return Color.FromArgb(ReadByte(), ReadByte(), ReadByte(), ReadByte());
        }
        #endregion
    }
}
