// Plain stand-in for devDept Eyeshot, written from its callers.
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using devDept.Eyeshot.Entities;

namespace devDept.Eyeshot
{
    /// <summary>
    /// How the attributes of the drawing are written to a DXF/DWG file.
    /// </summary>
    public enum attributeReferenceVisibilityType
    {
        /// <summary>Every attribute is written visible.</summary>
        AlwaysVisible,
        /// <summary>Each attribute keeps its own visibility.</summary>
        Separate
    }
}

namespace devDept.Eyeshot.Translators
{
    #region Readers

    /// <summary>
    /// Base of the file readers: DoWork reads the file into <see cref="Entities"/>, <see cref="Blocks"/>,
    /// <see cref="Layers"/> and <see cref="Units"/>; <see cref="AddToScene(Environment)"/> copies them into a model.
    /// </summary>
    public abstract partial class ReadFileAsync : WorkUnit
    {
        /// <summary>Creates a reader of the given file.</summary>
        protected ReadFileAsync(string fileName)
        {
            FileName = fileName;
        }

        /// <summary>The file read.</summary>
        public string FileName { get; }

        /// <summary>The top-level entities read (null before DoWork).</summary>
        public EntityList Entities { get; protected set; }

        /// <summary>The block definitions read.</summary>
        public BlockKeyedCollection Blocks { get; protected set; } = new BlockKeyedCollection();

        /// <summary>The layers read.</summary>
        internal LayerKeyedCollection Layers { get; } = new LayerKeyedCollection();

        /// <summary>The line types read (name and dash pattern).</summary>
        internal List<KeyValuePair<string, float[]>> LineTypes { get; } = new List<KeyValuePair<string, float[]>>();

        /// <summary>The length unit of the file.</summary>
        public linearUnitsType Units { get; protected set; } = linearUnitsType.Millimeters;

        /// <summary>Reads the file.</summary>
        protected override void DoWork(BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs)
        {
            Entities = new EntityList();
            using (StreamReader reader = new StreamReader(FileName))
            {
                Read(reader, worker);
            }
        }

        /// <summary>Parses the opened file into the result collections.</summary>
        internal abstract void Read(StreamReader reader, BackgroundWorker worker);

        /// <summary>Copies the layers, line types, blocks and entities read into the model and regenerates it.</summary>
        public void AddToScene(Environment environment)
        {
            AddToScene(environment, null);
        }

        /// <summary>Copies the layers, line types, blocks and entities read into the model and regenerates it.</summary>
        public void AddToScene(Environment environment, RegenOptions options)
        {
            foreach (Layer layer in Layers)
            {
                if (!environment.Layers.Contains(layer.Name))
                {
                    environment.Layers.Add(layer);
                }
            }
            foreach (KeyValuePair<string, float[]> lineType in LineTypes)
            {
                environment.LineTypes.Add(lineType.Key, lineType.Value);
            }
            foreach (Block block in Blocks)
            {
                if (BlockKeyedCollection.NameIs(block.Name, environment.RootBlock.Name))
                {
                    continue;
                }
                environment.Blocks.Remove(block.Name);
                environment.Blocks.Add(block);
            }
            if (Entities != null)
            {
                environment.Entities.AddRange(Entities);
            }
            environment.CurrentBlock.Units = Units;
            if (options != null && options.Async)
            {
                environment.StartWork(new Regeneration(environment.Entities, options));
                return;
            }
            environment.Entities.Regen(options);
            environment.Invalidate();
        }

        /// <summary>Gives the layer of that name, adding it when it is missing.</summary>
        internal Layer GetLayer(string name)
        {
            if (!Layers.Contains(name))
            {
                Layers.Add(name);
            }
            return Layers[name];
        }
    }

    #endregion

    #region Writers

    /// <summary>
    /// What a writer writes: the entities, their layers and blocks, and the length unit.
    /// </summary>
    public partial class WriteParams
    {
        /// <summary>Takes the given collections.</summary>
        protected WriteParams(IList<Entity> entities, LayerKeyedCollection layers, BlockKeyedCollection blocks)
        {
            Entities = entities ?? new List<Entity>();
            Layers = layers ?? new LayerKeyedCollection();
            Blocks = blocks ?? new BlockKeyedCollection();
        }

        /// <summary>Takes the entities, layers, blocks and line types of the model (the selected entities only when selectedOnly).</summary>
        protected WriteParams(Model model, bool selectedOnly) : this(null, model.Layers, model.Blocks)
        {
            Model = model;
            SelectedOnly = selectedOnly;
            LineTypes = model.LineTypes;
        }

        /// <summary>The entities given (for a model, see <see cref="GetEntities"/>).</summary>
        internal IList<Entity> Entities { get; }

        /// <summary>The layers.</summary>
        internal LayerKeyedCollection Layers { get; }

        /// <summary>The block definitions.</summary>
        internal BlockKeyedCollection Blocks { get; }

        /// <summary>The line types (model only).</summary>
        internal LineTypeKeyedCollection LineTypes { get; }

        /// <summary>The model the parameters were taken from, or null.</summary>
        internal Model Model { get; }

        /// <summary>Write only the selected entities of the model.</summary>
        public bool SelectedOnly { get; set; }

        /// <summary>The entities to write: those given, or the model's (selected ones only when SelectedOnly).</summary>
        internal List<Entity> GetEntities()
        {
            List<Entity> list = new List<Entity>();
            foreach (Entity entity in Model != null ? Model.Entities : Entities)
            {
                if (Model == null || !SelectedOnly || entity.Selected)
                {
                    list.Add(entity);
                }
            }
            return list;
        }
    }

    /// <summary>
    /// Write parameters with the length unit of the file.
    /// </summary>
    public partial class WriteParamsWithUnits : WriteParams
    {
        /// <summary>Takes the given collections and unit.</summary>
        public WriteParamsWithUnits(IList<Entity> entities, LayerKeyedCollection layers, BlockKeyedCollection blocks, linearUnitsType units, bool selectedOnly)
            : base(entities, layers, blocks)
        {
            Units = units;
            SelectedOnly = selectedOnly;
        }

        /// <summary>Takes the model's collections and the unit of its current block.</summary>
        public WriteParamsWithUnits(Model model, bool selectedOnly) : base(model, selectedOnly)
        {
            Units = model.CurrentBlock.Units;
        }

        /// <summary>The length unit written.</summary>
        public linearUnitsType Units { get; set; }
    }

    /// <summary>
    /// Base of the file writers: DoWork writes the parameters' entities to the file.
    /// </summary>
    public abstract partial class WriteFileAsync : WorkUnit
    {
        /// <summary>Creates a writer of the given file.</summary>
        protected WriteFileAsync(WriteParamsWithUnits writeParams, string fileName)
        {
            Params = writeParams;
            FileName = fileName;
        }

        /// <summary>The file written.</summary>
        public string FileName { get; }

        /// <summary>What is written.</summary>
        internal WriteParamsWithUnits Params { get; }

        /// <summary>Writes the file.</summary>
        protected override void DoWork(BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs)
        {
            using (StreamWriter writer = new StreamWriter(FileName, false, new System.Text.UTF8Encoding(false)))
            {
                writer.NewLine = "\r\n";
                Write(writer);
            }
        }

        /// <summary>Writes the parameters' content to the opened file.</summary>
        internal abstract void Write(StreamWriter writer);
    }

    #endregion
}
