/*
 * Serializable record stored in an ImageContainer's InkSplit and passed to the text layer
 * builder's split methods when the ink is turned back into text boxes. Every member uses
 * EmitDefaultValue = false, so false, zero and null values are left out of the serialized output
 * and come back as the same defaults when read.
 */
using System.Runtime.Serialization;

namespace ValriLia
{
    [DataContract]
    public class InkSplitData
    {
        /// <summary>
        /// Chooses the vertical or horizontal split path in ImageContainer.EditText; the vertical
        /// path accepts a single piece.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool IsVertical { get; set; }

        /// <summary>
        /// Kept as raw bytes and not interpreted by this class.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public byte[] EngineData { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Text { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string LayerName { get; set; }

        // 变换信息
        [DataMember(EmitDefaultValue = false)]
        public double MXX { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double MXY { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double MYX { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double MYY { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double MTX { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double MTY { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double LayerLeft { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double LayerTop { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double LayerW { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double LayerH { get; set; }

        // 透明度
        [DataMember(EmitDefaultValue = false)]
        public byte LayerOpacity { get; set; }

        /// <summary>
        /// Byte-typed like LayerOpacity, so it holds 0 to 255, and a 0 is omitted when serialized.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public byte LayerFillOpacity { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double SigmaPerPT { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public int Justification { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public bool HasAnchorFrac { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double AnchorFrac { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public bool AnchorFar { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double KT { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double UnrotW { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double ThetaDeg { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double SkewTanX { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double SkewTanY { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double Leading { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public bool AutoLeading { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double ParaAutoLead { get; set; }
    }
}
