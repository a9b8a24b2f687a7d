using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;

namespace AphelionData
{
    /// <summary>
    /// A stage of a cutscene: the child cutscenes it plays and how long it lasts, in
    /// milliseconds (a random 0 to RandomAdd... is added). NextState names the state that
    /// follows; by default the next one in the list.
    /// </summary>
    public class State
    {
        [ContentSerializer(Optional = true)]
        public string Name { get; set; }

        [ContentSerializer(Optional = true)]
        public string NextState { get; set; }

        [ContentSerializer(Optional = true)]
        public List<Cutscene> Cutscenes { get; set; } = new List<Cutscene>();

        [ContentSerializer(Optional = true)]
        public int MinTimeActive { get; set; }

        /// <summary>
        /// 0 (with RandomAddMaxTimeActive 0) for no limit.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public int MaxTimeActive { get; set; }

        [ContentSerializer(Optional = true)]
        public int RandomAddMinTimeActive { get; set; }

        [ContentSerializer(Optional = true)]
        public int RandomAddMaxTimeActive { get; set; }

        [ContentSerializerIgnore]
        public double CurrentMinTimeActive { get; set; }

        [ContentSerializerIgnore]
        public double CurrentMaxTimeActive { get; set; }

        internal State Clone(List<Image> sourceImages, List<Image> clonedImages)
        {
            State state = (State)MemberwiseClone();
            state.Cutscenes = Cutscenes.ConvertAll(cutscene => cutscene.Clone(sourceImages, clonedImages));
            return state;
        }
    }
}
