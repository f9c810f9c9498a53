namespace ZenriVo
{
    using devDept.Eyeshot;
    using devDept.Eyeshot.Entities;
    using devDept.Geometry;

    using System;

    /// <summary>Keep position and text value that must be forced for displaying
    /// an Overlay Text (serializable class)
    /// </summary>
    [Serializable]
    public class OverlayTextPosition
    {
        /// <summary>
        /// Leaves every property at its default, to be set after construction. Binary serialization
        /// also requires the property types, Point3D included, to be serializable.
        /// </summary>
        public OverlayTextPosition()
        {
        }

        /// <summary>Indicator about text value for overlay text <br /> LTCIDLA :
        /// pour la ligne gauche (Left RAF Id) <br /> LTCIDLB : pour le conteneur
        /// droite (Right RAF Id) <br /> LTCSPACE : pour le cheminement (Route
        /// Space) <br /> LTCFPL : pour le cheminement (Route Fiber Pair)
        /// </summary>
        public OverlayTextType TextType { get; set; }

        /// <summary>Gets or sets insertion point (position on 3D view) for overlay text</summary>
        public Point3D InsertionPoint { get; set; }

        /// <summary>S'il y a une valeur forcée à afficher à la place de celle contenue
        /// dans l'ORC
        /// </summary>
        public string ForcedValue { get; set; }
    }
}
