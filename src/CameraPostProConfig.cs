using Colorful;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// Puts this component under the Colorful section of the Add Component menu, next to the effects it
/// manages.
/// </summary>
[AddComponentMenu("Colorful/XXX_CameraPostProConfig_XXX")]
public class CameraPostProConfig : MonoBehaviour
{
    private const string c_resourcesPathString = "Resources/";

    /// <summary>
    /// Reads which settings file the current level names under "cameraPostProConfig". If there is
    /// no level data, no entry or an empty name, nothing is loaded and the camera's current effects
    /// stay as they are.
    /// </summary>
    public void LoadConfig()
    {
        LevelData levelData = (LevelData) PersistentScripts.LevelData;
        string filename = null;
        if ((levelData != null) && levelData.TryGetValue("cameraPostProConfig", out filename))
        {
            if (!string.IsNullOrEmpty(filename))
            {
                // Builds a full path under the Resources folder so that
                // AssetPathToResourceLoadPath can cut it back to a Resources.Load path.
                this.Load(string.Format("{0}/{1}", DirectoryName(), filename));
            }
        }
    }

    /// <summary>
    /// Converts an asset path into a Resources.Load path. It keeps the text after the last
    /// "Resources/" and drops the extension. For example,
    /// "Assets/Resources/CameraPostProConfig/level1.json" becomes "CameraPostProConfig/level1". It
    /// returns null for a null or empty input, for a path with no "Resources/" in it, and on any
    /// exception. Callers treat a null or empty result as "not loadable as a resource".
    /// </summary>
    internal static string AssetPathToResourceLoadPath(string assetPath)
    {
        string resourcePath = null;

        try
        {
            if(!string.IsNullOrEmpty(assetPath))
            {
                // Uses the last occurrence, so in "A/Resources/B/Resources/c.png" only "c" is
                // kept.
                int resourcePathStart = assetPath.LastIndexOf(c_resourcesPathString);

                if(resourcePathStart != -1)
                {
                    resourcePath = assetPath.Substring(resourcePathStart + c_resourcesPathString.Length);

                    // A path that ends right after "Resources/" gives an empty string, which is
                    // returned unchanged.
                    if(!string.IsNullOrEmpty(resourcePath))
                    {
                        resourcePath = System.IO.Path.ChangeExtension(resourcePath, null);
                    }
                }
            }
        }
        catch(Exception e)
        {
            Debug.LogException(e);
            resourcePath = null;
        }
        return resourcePath;
    }

    /// <summary>
    /// Captures one entry per effect type that is on this GameObject, keyed by the short type name.
    /// A type that fails to capture is logged and left out, and the rest are still collected.
    /// </summary>
    private void CollectObjectsForSerialization(AssetPaths assetPaths, Dictionary<string, CPPObject> objects)
    {
        foreach (Type subType in AvailablePostProComponentTypes)
        {
            Component component = base.GetComponent(subType);
            if (component != null)
            {
                try
                {
                    objects[subType.Name] = new CPPObject(assetPaths, component, subType);
                }
                catch(Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    /// <summary>
    /// Cached invariant number format. Using it when writing and parsing floats keeps "0.5"
    /// readable on machines whose culture uses a comma decimal separator.
    /// </summary>
    public static NumberFormatInfo InvariantNumberFormatInfo
    {
        get
        {
            if (m_invariantNumberFormatInfo == null)
            {
                m_invariantNumberFormatInfo = CultureInfo.InvariantCulture.NumberFormat;
            }
            return m_invariantNumberFormatInfo;
        }
    }

    public void Save()
    {
    }

    /// <summary>
    /// Removes every component of the given type, not only the first one. DestroyImmediate is used
    /// so the components are gone before a replacement of the same type is added in the same frame.
    /// </summary>
    private void RemoveExistingComponentsOfType(Type type)
    {
        Component[] currentComponents = base.GetComponents(type);

        foreach (Component c in currentComponents)
        {
            if (c != null)
            {
                DestroyImmediate(c);
            }
        }
    }

    private void RemoveExistingComponents()
    {
        foreach (Type subType in AvailablePostProComponentTypes)
        {
            this.RemoveExistingComponentsOfType(subType);
        }
    }

    public static string DirectoryName()
    {
        return string.Format("{0}/Resources/CameraPostProConfig", Application.dataPath);
    }

   public void Load()
    {
    }

    /// <summary>
    /// Replaces all managed effects with the ones stored in the file. Existing effects are removed
    /// first, so a missing or unreadable file leaves the camera with none of the listed effects
    /// rather than the old set. Any exception while reading the file stops the remaining entries
    /// from being applied, but entries already applied stay.
    /// </summary>
    public void Load(string fullFilename)
    {
        this.RemoveExistingComponents();

        // The argument is a full path. Only the part after the last "Resources/", without its
        // extension, is passed to Resources.Load.
        TextAsset asset = Resources.Load<TextAsset>(AssetPathToResourceLoadPath(fullFilename));

        if (asset != null)
        {
            Debug.Log("CameraPostProConfig.Load - loaded " + AssetPathToResourceLoadPath(fullFilename) + " OK.");
            try
            {
                Dictionary<string, CPPObject> objectsForSerialization = JsonConvert.DeserializeObject<Dictionary<string, CPPObject>>(asset.text);

                foreach (var thing in objectsForSerialization)
                {
                    CPPObject objectForSerialization = thing.Value;
                    // The components were all removed above, so AddNewComponent normally returns a
                    // fresh component. If the add fails it returns null, and CPPObject.Deserialize
                    // skips a null component.
                    objectForSerialization.Deserialize(this.AddNewComponent(objectForSerialization.ComponentType));
                }
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }
        }
        else
        {
            Debug.LogWarning("CameraPostProConfig.Load - failed to locate file " + AssetPathToResourceLoadPath(fullFilename) + " for loading.");
        }
    }

    /// <summary>
    /// Toggles an effect: it removes every instance if one is present and adds a single one
    /// otherwise.
    /// </summary>
    public void AddRemoveComponent(Type type)
    {
        Component component = base.GetComponent(type);
        if (component != null)
        {
            this.RemoveExistingComponentsOfType(type);
        }
        else
        {
            this.AddNewComponent(type);
        }
    }

    /// <summary>
    /// Adds at most one component of a type. It returns null if the type is already present or if
    /// AddComponent throws, so callers must handle null.
    /// </summary>
    public Component AddNewComponent(Type type)
    {
        Component retVal = null;
        Component component = base.GetComponent(type);
        if (component == null)
        {
            try
            {
                retVal = base.gameObject.AddComponent(type);
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }
        }
        else
        {
            Debug.LogWarning("Component of type " + type.ToString() + " already present on '" + base.name + "'. No new component has been added.");
        }
        return retVal;
    }

    public void Remove()
    {
    }

    public void Revert()
    {
    }

    /// <summary>
    /// The set of effect types this class adds, removes and serialises. A type that is not listed
    /// here is never cleared by Load and never captured.
    /// </summary>
    public static readonly Type[] AvailablePostProComponentTypes = new Type[] { typeof(BloomAndFlares), typeof(SENaturalBloomAndDirtyLens), typeof(AnalogTV), typeof(ContrastVignette), typeof(Grayscale), typeof(Levels), typeof(LookupFilter3D), typeof(RGBSplit), typeof(SSAOPro), typeof(VignetteAndChromaticAberration), typeof(ChromaticAberration), typeof(LookupFilter), typeof(Glitch), typeof(SCurveContrast), typeof(DynamicLookup), typeof(Smaa.SMAA), typeof(ScreenSpaceAmbientOcclusion), typeof(Bloom) };
    private static NumberFormatInfo m_invariantNumberFormatInfo;

    /// <summary>
    /// Records the assets referenced by captured fields, keyed by their asset path. Only the first
    /// asset added under a path is kept, and an empty name is ignored.
    /// </summary>
    public class AssetPaths
    {
        private Dictionary<string, UnityEngine.Object> m_assets = new Dictionary<string, UnityEngine.Object>(StringComparer.Ordinal);

        public void Add(UnityEngine.Object asset, string assetName)
        {
            if(!string.IsNullOrEmpty(assetName) && !m_assets.ContainsKey(assetName))
            {
                m_assets.Add(assetName, asset);
            }
        }

        /// <summary>
        /// Paths that cannot be turned into a Resources.Load path are handed to the loose-asset
        /// store. This lets Deserialize find those assets there by the same path later.
        /// </summary>
        public void RegisterLooseAssets()
        {
            LooseAssets looseAssets = PersistentScripts.GetLooseAssets();

            if (looseAssets != null)
            {
                foreach (var thing in m_assets)
                {
                    if (string.IsNullOrEmpty(CameraPostProConfig.AssetPathToResourceLoadPath(thing.Key)))
                    {
                        looseAssets.Add(thing.Key, thing.Value);
                    }
                }
            }
            else
            {
                Debug.LogError("CameraPostProConfig.AssetPaths.RegisterLooseAssets - failed to locate LooseAssetsManager");
            }
        }

        public void WarnInvalidResourcePaths()
        {
            List<string> invalidPaths = new List<string>(m_assets.Count);
            foreach(string assetPath in m_assets.Keys)
            {
                if (string.IsNullOrEmpty(CameraPostProConfig.AssetPathToResourceLoadPath(assetPath)))
                {
                    invalidPaths.Add(assetPath);
                }
            }
        }
    }

    /// <summary>
    /// The stored form of one effect component: its type, its enabled flag and one entry per public
    /// instance field.
    /// </summary>
    public class CPPObject
    {
        public CPPObject()
        {
            this.ComponentType = null;
            this.Enabled = false;
            this.Properties = null;
        }

        public CPPObject(AssetPaths assetPaths, Component c, Type type) : this()
        {
            this.ComponentType = type;

            try
            {
                // The cast throws for a component that is not a MonoBehaviour. That case is stored
                // as disabled.
                Enabled = ((MonoBehaviour)c).enabled;
            }
            catch(Exception)
            {
                Enabled = false;
            }

            this.Properties = new System.Collections.Generic.List<CPPObject.CPPProperty>();
            // Only public instance fields are captured, so properties and private serialised
            // fields are not saved or restored.
            FieldInfo[] fieldInfo = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetField);
            foreach(FieldInfo fi in fieldInfo)
            {
                try
                {
                    CPPProperty p = new CPPProperty(assetPaths, fi, fi.GetValue(c));

                    if (p != null)
                    {
                        this.Properties.Add(p);
                    }
                }
                catch(Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>
        /// One field stored as a name, a type and a string value. The text format for each type
        /// must match between the capturing constructor and Deserialize.
        /// </summary>
        public class CPPProperty
        {
            public CPPProperty()
            {
                this.propertyName = null;
                this.propertyValue = null;
                this.propertyType = null;
            }

            public CPPProperty(AssetPaths assetPaths, FieldInfo fi, object val) : this()
            {
                this.propertyName = fi.Name;
                this.propertyType = fi.FieldType;

                // A null field value is stored as an empty string.
                if (val == null)
                {
                    this.propertyValue = string.Empty;
                }
                else
                {
                    try
                    {
                        if (propertyType.IsEnum)
                        {
                            this.propertyValue = val.ToString();
                        }
                        else
                        {
                            switch (propertyType.ToString())
                            {
                                case "System.Boolean":
                                case "System.Int32":
                                case "System.String":
                                {
                                    this.propertyValue = val.ToString();
                                    break;
                                }

                                case "System.Single":
                                {
                                    // Written with the invariant format so that Single.Parse with
                                    // the same format reads it back.
                                    this.propertyValue = ((Single)val).ToString(CameraPostProConfig.InvariantNumberFormatInfo);
                                    break;
                                }

                                case "UnityEngine.Color":
                                case "UnityEngine.Vector2":
                                case "UnityEngine.Vector3":
                                case "UnityEngine.Vector4":
                                {
                                    this.propertyValue = val.ToString();
                                    break;
                                }

                                case "UnityEngine.Shader":
                                case "UnityEngine.Texture":
                                case "UnityEngine.Texture2D":
                                {
                                    UnityEngine.Object obj = val as UnityEngine.Object;
                                    if (obj == null)
                                    {
                                        this.propertyValue = string.Empty;
                                    }
                                    else
                                    {
                                        string assetPath = obj.name;
#if UNITY_EDITOR
                                        assetPath = UnityEditor.AssetDatabase.GetAssetPath(obj);
#endif
                                        this.propertyValue = assetPath;
                                        assetPaths.Add(obj, assetPath);
                                    }
                                    break;
                                }

                                case "Smaa.Preset":
                                {
                                    this.propertyValue = SmaaPresetToString(val as Smaa.Preset);
                                    break;
                                }

                                case "Smaa.PredicationPreset":
                                {
                                    this.propertyValue = SmaaPredicationPresetToString(val as Smaa.PredicationPreset);
                                    break;
                                }

                                default:
                                {
                                    // An unsupported field type throws here. The throw is caught
                                    // and logged below, so the field is still stored, with a null
                                    // value.
                                    throw new CPPPropertyNotSupported(propertyType);
                                }
                            }
                        }
                    }
                    catch(Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }

            internal static bool m_bWarnedMissingLooseAssetsManager = false;

            public string propertyName { get; set; }
            public Type propertyType { get; set; }
            public string propertyValue { get; set; }

            /// <summary>
            /// Reads the "RGBA(r, g, b, a)" text form. For "RGBA(1.000, 0.500, 0.000, 1.000)",
            /// splitting on ',' and ')' gives "1.000", " 0.500", " 0.000", " 1.000" and "".
            /// Single.Parse accepts the leading spaces. Input without the prefix, or input that
            /// fails to parse, gives a colour with all four channels at zero.
            /// </summary>
            internal Color ParseColour(string s)
            {
                Color c = new Color();
                if (s.StartsWith("RGBA("))
                {
                    try
                    {
                        string[] split = s.Remove(0, "RGBA(".Length).Split(',', ')');
                        c.r = Single.Parse(split[0], CameraPostProConfig.InvariantNumberFormatInfo);
                        c.g = Single.Parse(split[1], CameraPostProConfig.InvariantNumberFormatInfo);
                        c.b = Single.Parse(split[2], CameraPostProConfig.InvariantNumberFormatInfo);
                        c.a = Single.Parse(split[3], CameraPostProConfig.InvariantNumberFormatInfo);
                    }
                    catch(Exception)
                    {
                        c = default(Color);
                    }
                }
                return c;
            }

            /// <summary>
            /// Reads "(x, y)". It gives the zero vector if the text does not start with "(" or
            /// fails to parse. The vector readers below follow the same rule.
            /// </summary>
            internal Vector2 ParseVector2(string s)
            {
                Vector2 v2 = new Vector2();

                if (s.StartsWith("("))
                {
                    try
                    {
                        string[] split = s.Remove(0, "(".Length).Split(',', ')');
                        v2.x = Single.Parse(split[0], CameraPostProConfig.InvariantNumberFormatInfo);
                        v2.y = Single.Parse(split[1], CameraPostProConfig.InvariantNumberFormatInfo);
                    }
                    catch(Exception)
                    {
                        v2 = default(Vector2);
                    }
                }
                return v2;
            }

            internal Vector3 ParseVector3(string s)
            {
                Vector3 v3 = new Vector3();
                if (s.StartsWith("("))
                {
                    try
                    {
                        string[] split = s.Remove(0, "(".Length).Split(',', ')');
                        v3.x = Single.Parse(split[0], CameraPostProConfig.InvariantNumberFormatInfo);
                        v3.y = Single.Parse(split[1], CameraPostProConfig.InvariantNumberFormatInfo);
                        v3.z = Single.Parse(split[2], CameraPostProConfig.InvariantNumberFormatInfo);
                    }
                    catch(Exception)
                    {
                        v3 = default(Vector3);
                    }
                }
                return v3;
            }

            internal Vector4 ParseVector4(string s)
            {
                Vector4 v4 = new Vector4();

                if (s.StartsWith("("))
                {
                    try
                    {
                        string[] split = s.Remove(0, "(".Length).Split(',', ')');
                        v4.x = Single.Parse(split[0], CameraPostProConfig.InvariantNumberFormatInfo);
                        v4.y = Single.Parse(split[1], CameraPostProConfig.InvariantNumberFormatInfo);
                        v4.z = Single.Parse(split[2], CameraPostProConfig.InvariantNumberFormatInfo);
                        v4.w = Single.Parse(split[3], CameraPostProConfig.InvariantNumberFormatInfo);
                    }
                    catch(Exception)
                    {
                        v4 = default(Vector4);
                    }
                }
                return v4;
            }

            /// <summary>
            /// Writes eight comma-separated values in the same order that SmaaPresetFromString
            /// reads them. Changing the order in one method requires the same change in the other.
            /// </summary>
            internal string SmaaPresetToString(Smaa.Preset p)
            {
                return string.Format(CameraPostProConfig.InvariantNumberFormatInfo, "{0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}", p.DiagDetection, p.CornerDetection, p.Threshold, p.DepthThreshold, p.MaxSearchSteps, p.MaxSearchStepsDiag, p.CornerRounding, p.LocalContrastAdaptationFactor);
            }

            /// <summary>
            /// Splits on ',' only, so the fields keep the leading space written by the ", "
            /// separator. bool.Parse and the number parsers accept that space. Fewer than eight
            /// parts throws, and the caller logs it.
            /// </summary>
            internal Smaa.Preset SmaaPresetFromString(string s)
            {
                string[] split = s.Split(',');
                return new Smaa.Preset()
                {
                    DiagDetection = bool.Parse(split[0]),
                    CornerDetection = bool.Parse(split[1]),
                    Threshold = Single.Parse(split[2], CameraPostProConfig.InvariantNumberFormatInfo),
                    DepthThreshold = Single.Parse(split[3], CameraPostProConfig.InvariantNumberFormatInfo),
                    MaxSearchSteps = int.Parse(split[4]),
                    MaxSearchStepsDiag = int.Parse(split[5]),
                    CornerRounding = int.Parse(split[6]),
                    LocalContrastAdaptationFactor = Single.Parse(split[7], CameraPostProConfig.InvariantNumberFormatInfo)
                };
            }

            internal string SmaaPredicationPresetToString(Smaa.PredicationPreset p)
            {
                return string.Format(CameraPostProConfig.InvariantNumberFormatInfo, "{0}, {1}, {2}", p.Threshold, p.Scale, p.Strength);
            }

            internal Smaa.PredicationPreset SmaaPredicationPresetFromString(string s)
            {
                string[] split = s.Split(',');
                return new Smaa.PredicationPreset()
                {
                    Threshold = Single.Parse(split[0], CameraPostProConfig.InvariantNumberFormatInfo),
                    Scale = Single.Parse(split[1], CameraPostProConfig.InvariantNumberFormatInfo),
                    Strength = Single.Parse(split[2], CameraPostProConfig.InvariantNumberFormatInfo),
                };
            }

            /// <summary>
            /// Writes the stored value into the field of the same name on the component. A missing
            /// field, or a value that fails to parse, is logged and that field keeps its current
            /// value.
            /// </summary>
            internal void Deserialize(Component c)
            {
                FieldInfo fieldInfo = c.GetType().GetField(this.propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetField);

                if (fieldInfo != null)
                {
                    try
                    {
                        if (propertyType.IsEnum)
                        {
                            // Enum values are stored by name, so a renamed enum member fails to
                            // parse here.
                            fieldInfo.SetValue(c, Enum.Parse(propertyType, this.propertyValue));
                        }
                        else
                        {
                            switch (propertyType.ToString())
                            {
                                case "System.Boolean":
                                {
                                    fieldInfo.SetValue(c, Boolean.Parse(this.propertyValue));
                                    break;
                                }

                                case "System.Int32":
                                {
                                    fieldInfo.SetValue(c, Int32.Parse(this.propertyValue));
                                    break;
                                }

                                case "System.Single":
                                {
                                    fieldInfo.SetValue(c, Single.Parse(this.propertyValue, CameraPostProConfig.InvariantNumberFormatInfo));
                                    break;
                                }

                                case "System.String":
                                {
                                    fieldInfo.SetValue(c, this.propertyValue);
                                    break;
                                }

                                case "UnityEngine.Color":
                                {
                                    fieldInfo.SetValue(c, this.ParseColour(this.propertyValue));
                                    break;
                                }

                                case "UnityEngine.Vector2":
                                {
                                    fieldInfo.SetValue(c, this.ParseVector2(this.propertyValue));
                                    break;
                                }

                                case "UnityEngine.Vector3":
                                {
                                    fieldInfo.SetValue(c, this.ParseVector3(this.propertyValue));
                                    break;
                                }

                                case "UnityEngine.Vector4":
                                {
                                    fieldInfo.SetValue(c, this.ParseVector4(this.propertyValue));
                                    break;
                                }

                                case "UnityEngine.Shader":
                                case "UnityEngine.Texture":
                                case "UnityEngine.Texture2D":
                                {
                                    // An empty value leaves val null, so the field is cleared.
                                    UnityEngine.Object val = null;

                                    if(!string.IsNullOrEmpty(this.propertyValue))
                                    {
                                        //  see if this is a path we can load as a resource
                                        string resourceLoadPath = AssetPathToResourceLoadPath(this.propertyValue);

                                        if (string.IsNullOrEmpty(resourceLoadPath))
                                        {
                                            LooseAssets looseAssets = PersistentScripts.GetLooseAssets();

                                            if (looseAssets != null)
                                            {
                                                if (looseAssets.TryGetValue(this.propertyValue, out val) == false)
                                                {
                                                    Debug.LogError("CameraPostProConfig.CPPObject.CPPProperty.Deserialize  - failed to locate resource '" + this.propertyValue + "' in LooseAssetsManager");
                                                }
                                            }
                                            else
                                            {
                                                // This warning is logged only once per run, because
                                                // the flag is static and shared by all properties.
                                                if (m_bWarnedMissingLooseAssetsManager == false)
                                                {
                                                    Debug.LogError("CameraPostProConfig.CPPObject.CPPProperty.Deserialize  - failed to locate LooseAssetsManager");
                                                    m_bWarnedMissingLooseAssetsManager = true;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            val = Resources.Load(resourceLoadPath);
                                        }
                                    }

                                    fieldInfo.SetValue(c, val);
                                    break;
                                }

                                case "Smaa.Preset":
                                {
                                    fieldInfo.SetValue(c, this.SmaaPresetFromString(this.propertyValue));
                                    break;
                                }

                                case "Smaa.PredicationPreset":
                                {
                                    fieldInfo.SetValue(c, this.SmaaPredicationPresetFromString(this.propertyValue));
                                    break;
                                }

                                default:
                                {
                                    throw new CPPPropertyNotSupported(propertyType);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.Log(string.Format("Error when deserializing property - {0}", ex.Message));
                    }
                }
                else
                {
                    Debug.Log(string.Format("Error when deserializing property - Failed to locate {0} field on {1} of type {2}.", this.propertyName, c.name, c.GetType().ToString()));
                }
            }

            public class CPPPropertyNotSupported : Exception
            {
                public CPPPropertyNotSupported(Type type)
                {
                    m_Type = type;
                }

                public override string Message
                {
                    get
                    {
                        return string.Format("Serializing of Type '{0}' is not (yet) supported. Speak to Dana", m_Type.ToString());
                    }
                }

                private Type m_Type;
            }
        }

        private static bool SkipField(FieldInfo fi)
        {
            bool skipField = false;

            if (fi.FieldType == typeof(Shader))
            {
                skipField = true;
            }

            return skipField;
        }

        public Type ComponentType { get; set; }
        public bool Enabled { get; set; }
        public List<CPPProperty> Properties { get; set; }

        /// <summary>
        /// Fields are applied before the enabled flag, so an effect is switched on only after its
        /// values are in place. An exception stops the remaining properties and the enabled flag
        /// for this component only.
        /// </summary>
        internal void Deserialize(Component c)
        {
            if (c != null)
            {
                try
                {
                    foreach (CPPProperty property in this.Properties)
                    {
                        property.Deserialize(c);
                    }

                    MonoBehaviour pp = c as MonoBehaviour;
                    if (pp != null)
                    {
                        pp.enabled = Enabled;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
