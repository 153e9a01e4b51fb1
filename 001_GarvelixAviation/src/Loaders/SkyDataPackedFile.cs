/*
 * Describes one packed entry in a .sky file: its name, whether it is compressed, and where its
 * bytes lie. ReadFilesFromStream fills these values in, and ReadFileFromStream reads them to open
 * the entry.
 */
using Garvelix.Aviation;

namespace Garvelix.Aviation.Loaders
{
    public class SkyDataPackedFile
    {
        private object parent;

        public string Filename{ get; internal set; }

        /// <summary>
        /// Absolute position in the package stream of the entry's first content byte.
        /// </summary>
        internal int Offset{ get; set; }

        public bool Compressed{ get; internal set; }

        public int ContentLength{ get; set; }

        public SkyDataPackedFile( object parent ){ this.parent = parent; }

        public object Parent
        {
            get { return this.parent; }
        }

        public override string ToString(){ return this.Filename; }

    }
}
