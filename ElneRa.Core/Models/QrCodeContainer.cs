/*
 * Turns the 17 positional strings of a QR code's flat metadata into typed properties, parsing
 * counts and lengths as ints and pretension figures as floats. IsComplete then reports whether the
 * key identifying fields hold values, and Path splits the group path into segments. All parsing
 * happens in the constructor, so a malformed field throws there and no partly filled object is
 * returned.
 */
using System;
using System.Globalization;
using System.Linq;

namespace ElneRa.Core.Models
{
    public class QrCodeContainer
    {
        public QrCodeContainer(QrCodeFlatContainer flat)
        {
            // A null flat or null MetaData throws NullReferenceException here; any count other
            // than exactly 17 is rejected, so indices 0 to 16 below are always in range.
            if (flat.MetaData.Length != 17)
                throw new ArgumentException("Length of QR code metadata is invalid");

            // Fields are read purely by position, so the order of values in the QR payload must
            // match this list.
            Schema_Version = flat.MetaData[0];
            Turbine_ID = flat.MetaData[1];
            Rotor_Size = flat.MetaData[2];
            Power_Rating = flat.MetaData[3];
            Mark = flat.MetaData[4];
            Bolt_Group_Path= flat.MetaData[5];
            Name_Of_Bolt_Group = flat.MetaData[6];
            // int.Parse and float.Parse throw on empty or non-numeric fields. Decimals are read
            // with a decimal point whatever the machine's culture.
            Number_of_Bolts = int.Parse(flat.MetaData[7]);
            Number_of_Tags = int.Parse(flat.MetaData[8]);
            Bolt_M_size = flat.MetaData[9];
            Bolt_Material_Grade = flat.MetaData[10];
            Bolt_Type = flat.MetaData[11];
            Nom_Bolt_Length_mm = int.Parse(flat.MetaData[12]);
            Bolt_kN_min_pretension = float.Parse(flat.MetaData[13], CultureInfo.InvariantCulture);
            Bolt_kN_max_pretension = float.Parse(flat.MetaData[14], CultureInfo.InvariantCulture);
            Bolt_kN_min_characteristic_pretension = float.Parse(flat.MetaData[15], CultureInfo.InvariantCulture);
            Bolt_liniar_relationship_kN_mm = float.Parse(flat.MetaData[16], CultureInfo.InvariantCulture);
        }

        public string Schema_Version { get; set; }
        public string Turbine_ID { get; set; }
        public string Rotor_Size { get; set; }
        public string Power_Rating { get; set; }
        public string Mark { get; set; }
        public string Bolt_Group_Path { get; set; }
        public string Name_Of_Bolt_Group { get; set; }
        public int? Number_of_Bolts { get; set; }
        public int? Number_of_Tags { get; set; }
        public string Bolt_M_size { get; set; }
        public string Bolt_Material_Grade { get; set; }
        public string Bolt_Type { get; set; }
        public int? Nom_Bolt_Length_mm { get; set; }
        public float? Bolt_kN_min_pretension { get; set; }
        public float? Bolt_kN_max_pretension { get; set; }
        public float? Bolt_kN_min_characteristic_pretension { get; set; }
        public float? Bolt_liniar_relationship_kN_mm { get; set; }

        public System.Collections.Generic.IEnumerable<string> Path
        {
            get
            {
                // Example: "A/B/C" gives A, B, C; a leading slash gives an empty first segment,
                // and a null Bolt_Group_Path throws.
                var parts = Bolt_Group_Path.Split('/');
                return parts.ToArray();
            }
        }


        public bool IsComplete()
        {
            // Every check runs without early exit, and the result is true only when none fails.
            var isOk = true;

            if (string.IsNullOrEmpty(Turbine_ID))
                isOk = false;
            if (string.IsNullOrEmpty(Schema_Version))
                isOk = false;
            // A null nullable int never equals 0, so a count or length set to null after
            // construction passes; the four pretension floats and the remaining strings aren't
            // checked.
            if (Nom_Bolt_Length_mm == 0)
                isOk = false;
            if (Number_of_Bolts == 0)
                isOk = false;
            if (Number_of_Tags == 0)
                isOk = false;
            if (string.IsNullOrEmpty(Bolt_Material_Grade))
                isOk = false;
            if (string.IsNullOrEmpty(Bolt_Type))
                isOk = false;
            if (string.IsNullOrEmpty(Bolt_M_size))
                isOk = false;
            if (string.IsNullOrEmpty(Bolt_Group_Path))
                isOk = false;
            return isOk;
        }
    }
}
