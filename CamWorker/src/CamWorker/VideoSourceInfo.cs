using System.Drawing;

using AForge.Video.DirectShow;

namespace CamWorker
{
    /// <summary>
    /// Одна найденная камера: её режимы, выбранный режим и место в миксере
    /// </summary>
    public class VideoSourceInfo
    {
        public string Name;
        public string Moniker;
        public VideoCapabilities[] VideoCapabilities;
        /// <summary>
        /// выбранный режим
        /// </summary>
        public VideoCapabilities currentvc;
        /// <summary>
        /// камера уже занята
        /// </summary>
        public bool used;
        /// <summary>
        /// камера рисуется в миксере
        /// </summary>
        public bool mixeruse;
        /// <summary>
        /// левый верхний угол в миксере
        /// </summary>
        public Point Pos;

        public VideoSourceInfo(string name, string moniker)
        {
            Name = name;
            Moniker = moniker;
        }
    }
}
