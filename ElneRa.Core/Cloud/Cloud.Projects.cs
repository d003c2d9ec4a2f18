/*
 * JSON shapes for the cloud back end, read and written with Newtonsoft.Json. A Project holds its
 * main groups. Each Group holds sub groups in Children and bolts in Bolts, each Bolt holds its
 * Elongations, and Point gives a trigger position. Besides this nesting, each child carries the Id
 * of its owner (ProjectReference, ParentReference, ParentGroupReference, BoltId). Every member
 * maps to the camelCase name in its JsonProperty. DisallowNull members may be missing from the
 * JSON but may not be null there; Required.Default members may be missing or null. Null members
 * are left out when writing.
 */
namespace ElneRa.Core.Cloud {
    using Newtonsoft.Json;
    using System = global::System;

    /// <summary>
    /// One project with its whole group tree nested in MainGroups. A missing id, version or date
    /// keeps its default, such as Guid.Empty or 0.
    /// </summary>
    public class Project {
        [JsonProperty("id", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public System.Guid Id { get; set; }

        [JsonProperty("version", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int Version { get; set; }

        [JsonProperty("displayOrder", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int DisplayOrder { get; set; }

        /// <summary>
        /// DateTimeOffset keeps the offset that is sent, unlike the DateTime stamps on groups and
        /// bolts.
        /// </summary>
        [JsonProperty("modifiedDate", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public System.DateTimeOffset ModifiedDate { get; set; }

        [JsonProperty("siteId", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public System.Guid SiteId { get; set; }

        [JsonProperty("siteName", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string SiteName { get; set; }

        [JsonProperty("lastSyncedBy", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string LastSyncedBy { get; set; }

        [JsonProperty("projectName", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string ProjectName { get; set; }

        [JsonProperty("projectDescription", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string ProjectDescription { get; set; }

        /// <summary>
        /// A missing localOnly key reads as false.
        /// </summary>
        [JsonProperty("localOnly", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool LocalOnly { get; set; }

        /// <summary>
        /// Free-form string pairs. When the dictionary is null, the whole extraData key is left out
        /// of the written JSON.
        /// </summary>
        [JsonProperty("extraData", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.IDictionary<string, string> ExtraData { get; set; }

        /// <summary>
        /// The top of the group tree. Each entry can nest further groups through Children.
        /// </summary>
        [JsonProperty("mainGroups", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Group> MainGroups { get; set; }
    }

    /// <summary>
    /// One node of the group tree. Any node can hold both sub groups and bolts, since every Group
    /// has both collections.
    /// </summary>
    public class Group {
        [JsonProperty("id", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public System.Guid Id { get; set; }

        [JsonProperty("projectReference", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public System.Guid ProjectReference { get; set; }

        /// <summary>
        /// Nullable, unlike the other ids here. When null, the key is left out of the JSON, and a
        /// missing key reads back as null.
        /// </summary>
        [JsonProperty("parentReference", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.Guid? ParentReference { get; set; }

        [JsonProperty("displayOrder", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int DisplayOrder { get; set; }

        [JsonProperty("level", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int Level { get; set; }

        [JsonProperty("levelName", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string LevelName { get; set; }

        [JsonProperty("description", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Description { get; set; }

        [JsonProperty("saveComment", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string SaveComment { get; set; }

        [JsonProperty("pauseComment", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string PauseComment { get; set; }

        /// <summary>
        /// The spring and pretension values are single-precision floats. A missing key reads as 0,
        /// and a value is always written, since a float is never null.
        /// </summary>
        [JsonProperty("springConstant", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public float SpringConstant { get; set; }

        [JsonProperty("maxPretensionForce", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public float MaxPretensionForce { get; set; }

        [JsonProperty("minPretensionForce", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public float MinPretensionForce { get; set; }

        [JsonProperty("minCharacteristicPretensionForce", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public float MinCharacteristicPretensionForce { get; set; }

        /// <summary>
        /// Nullable, so a group without a stamp omits the key instead of writing DateTime.MinValue.
        /// </summary>
        [JsonProperty("modifiedUtcDateTime", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.DateTime? ModifiedUtcDateTime { get; set; }

        /// <summary>
        /// Recursive: each child is a Group with its own Children and Bolts, so the data alone sets
        /// how deep the tree goes.
        /// </summary>
        [JsonProperty("children", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Group> Children { get; set; }

        /// <summary>
        /// Bolts sit beside Children on the same node, so walking a tree for every bolt means
        /// visiting each group's Bolts and then recursing into Children.
        /// </summary>
        [JsonProperty("bolts", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Bolt> Bolts { get; set; }
    }

    /// <summary>
    /// One bolt: identity and placement ids, descriptive text fields, numeric measuring settings
    /// and the list of its Elongations.
    /// </summary>
    public class Bolt {
        [JsonProperty("id", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public System.Guid Id { get; set; }

        /// <summary>
        /// Id of the group whose Bolts list holds this bolt. It is stored alongside the nesting, so
        /// a lone bolt still names its group.
        /// </summary>
        [JsonProperty("parentGroupReference", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public System.Guid ParentGroupReference { get; set; }

        [JsonProperty("projectReference", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public System.Guid ProjectReference { get; set; }

        [JsonProperty("version", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int Version { get; set; }

        [JsonProperty("displayOrder", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int DisplayOrder { get; set; }

        [JsonProperty("boltNumber", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int BoltNumber { get; set; }

        /// <summary>
        /// A missing usedInGroup key reads as false.
        /// </summary>
        [JsonProperty("usedInGroup", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool UsedInGroup { get; set; }

        [JsonProperty("boltSize", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string BoltSize { get; set; }

        [JsonProperty("material", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Material { get; set; }

        [JsonProperty("boltType", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string BoltType { get; set; }

        /// <summary>
        /// Gain, apxLength, threadLength, correction, range and delay are doubles. A missing key
        /// reads as 0, and a value is always written.
        /// </summary>
        [JsonProperty("gain", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public double Gain { get; set; }

        [JsonProperty("apxLength", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public double ApxLength { get; set; }

        [JsonProperty("threadLength", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public double ThreadLength { get; set; }

        /// <summary>
        /// Kept as text, like flange and springConstant, so a null value is simply omitted on
        /// write.
        /// </summary>
        [JsonProperty("nrWashers", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string NrWashers { get; set; }

        [JsonProperty("flange", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Flange { get; set; }

        [JsonProperty("springConstant", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string SpringConstant { get; set; }

        /// <summary>
        /// A separate flag. Nothing here derives it from whether tag is null or empty, so the two
        /// are set independently.
        /// </summary>
        [JsonProperty("hasTag", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool HasTag { get; set; }

        [JsonProperty("tag", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Tag { get; set; }

        [JsonProperty("productionBatch", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string ProductionBatch { get; set; }

        [JsonProperty("supplierName", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string SupplierName { get; set; }

        /// <summary>
        /// A nested object with x and y. When null, the whole trigger key is left out.
        /// </summary>
        [JsonProperty("trigger", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public Point Trigger { get; set; }

        [JsonProperty("correction", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public double Correction { get; set; }

        [JsonProperty("range", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public double Range { get; set; }

        [JsonProperty("delay", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public double Delay { get; set; }

        [JsonProperty("modifiedUtcDateTime", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.DateTime? ModifiedUtcDateTime { get; set; }

        /// <summary>
        /// Newtonsoft.Json writes a byte array as one base64 string and reads it back from one.
        /// </summary>
        [JsonProperty("referenceGraph", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public byte[] ReferenceGraph { get; set; }

        /// <summary>
        /// The measurements of this bolt. Each also names the bolt through BoltId.
        /// </summary>
        [JsonProperty("elongations", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Elongation> Elongations { get; set; }
    }

    /// <summary>
    /// One measurement of a bolt: its length, temperature and correlation, the settings it was
    /// taken at and its wave graph.
    /// </summary>
    public class Elongation {
        [JsonProperty("id", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public System.Guid Id { get; set; }

        /// <summary>
        /// Id of the bolt this measurement belongs to, stored alongside the nesting in
        /// Bolt.Elongations.
        /// </summary>
        [JsonProperty("boltId", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public System.Guid BoltId { get; set; }

        [JsonProperty("displayOrder", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int DisplayOrder { get; set; }

        [JsonProperty("displayName", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string DisplayName { get; set; }

        [JsonProperty("comment", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Comment { get; set; }

        /// <summary>
        /// A byte array, so it travels as base64, as ReferenceGraph does on Bolt.
        /// </summary>
        [JsonProperty("graph", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public byte[] Graph { get; set; }

        [JsonProperty("length", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public double Length { get; set; }

        [JsonProperty("temperature", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public double Temperature { get; set; }

        [JsonProperty("correlation", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public double Correlation { get; set; }

        /// <summary>
        /// Not nullable: a missing date key leaves DateTime.MinValue.
        /// </summary>
        [JsonProperty("date", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public System.DateTime Date { get; set; }

        /// <summary>
        /// A text date kept beside Date. Nothing here parses it or checks its format.
        /// </summary>
        [JsonProperty("sm2DateString", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Sm2DateString { get; set; }

        [JsonProperty("gain", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public double Gain { get; set; }

        [JsonProperty("delay", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public double Delay { get; set; }

        [JsonProperty("range", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public double Range { get; set; }

        /// <summary>
        /// Nullable, like Bolt.Trigger: a null trigger omits the key.
        /// </summary>
        [JsonProperty("trigger", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public Point Trigger { get; set; }

        [JsonProperty("auditInfo", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string AuditInfo { get; set; }
    }

    /// <summary>
    /// Both coordinates are doubles. An absent key reads as 0, and a JSON null is refused.
    /// </summary>
    public class Point {
        [JsonProperty("x", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public double X { get; set; }

        [JsonProperty("y", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public double Y { get; set; }
    }

    /// <summary>
    /// Id is a string here, not a Guid, and both members may be missing or null.
    /// </summary>
    public class Role {
        [JsonProperty("id", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Id { get; set; }

        [JsonProperty("name", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }
    }

    /// <summary>
    /// Each member has an explicit number, so its integer value stays the same if the members are
    /// reordered.
    /// </summary>
    public enum State {
        NotSyncedUp = 0,
        Conflict = 1,
        Modified = 2,
        NotSyncedDown = 3,
        Same = 4,
        Server = 5,
        Local = 6,
    }
}
