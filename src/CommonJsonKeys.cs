/*
 * Collects the string constants used as JSON keys for lab objects: identity and type, Lua data,
 * transform components, slave links and drug dependencies. They are const, so each value is copied
 * into calling assemblies at compile time, and changing a value means rebuilding those callers.
 */
using System;
namespace VLabResource
{
	[Serializable]
	public static class CommonJsonKeys
	{
		public const string CKeyGUID = "GUID";
		public const string CKeyLabObjectType = "LabObjectType";
		public const string CKeyClassAndABName = "ClassAndABName";
		public const string CKeyNewCreate = "NewCreate";
		public const string CKeyLuaAgent = "LuaAgent";
		public const string CKeyNumberName = "NumberName";
		public const string CKeyNumberText = "NumberText";
		public const string CKeyObjName = "ObjName";
		public const string CKeyClassificate = "Classificate";
		public const string CKeyLuaData = "LuaData";
		public const string CKeyObjectData = "objectData";
		public const string CKeyCompositeId = "CompositeId";
		/// <summary>
		/// Holds the same string as CKeyObjectData, so both constants refer to one and the same
		/// JSON entry.
		/// </summary>
		public const string CKeyObjectParam = "objectData";
		public const string CKeyTransformInfo = "TransformInfo";
		public const string CKeyPositionX = "PositionX";
		public const string CKeyPositionY = "PositionY";
		public const string CKeyPositionZ = "PositionZ";
		public const string CKeyScaleX = "ScaleX";
		public const string CKeyScaleY = "ScaleY";
		public const string CKeyScaleZ = "ScaleZ";
		public const string CKeyRotateX = "RotateX";
		public const string CKeyRotateY = "RotateY";
		public const string CKeyRotateZ = "RotateZ";
		/// <summary>
		/// Rotation is stored as four components, X, Y, Z and W, while position and scale use three
		/// each.
		/// </summary>
		public const string CKeyRotateW = "RotateW";
		public const string CKeyDragCreate = "DragCreate";
		public const string CKeyIsSlave = "IsSlave";
		public const string CKeySlaves = "Slaves";
		public const string CKeyDrugData = "DrugData";
		public const string CKeyDrugDependenceId = "DependenceId";
		public const string CKeyDrugDependenceABName = "DependenceABName";
		public const string CKeyDrugSoleID = "SoleID";
		public const string CKeyDrugABName = "DrugABName";
		public const string CKeyVersion = "version";
	}
}
