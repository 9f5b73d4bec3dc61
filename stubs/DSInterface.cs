// Stand-in for the DirectShow COM declarations (namespace DSInterface). There is no COM and no
// DirectShow on these machines: these are plain declarations with the signatures as the project
// calls them, and nothing implements them here.
using System;
using System.Runtime.InteropServices;

namespace DSInterface
{
    public enum FilterState
    {
        Stopped,
        Paused,
        Running
    }

    public interface IMediaControl
    {
        int Run();
        int Stop();
        int GetState(int msTimeout, ref FilterState filterState);
    }

    public interface IBasicAudio
    {
        int put_Volume(int volume);
        int get_Volume(ref int volume);
    }

    /// <summary>
    /// IBaseFilter declares no methods here, whereas the DirectShow interface has state, pin
    /// enumeration and graph-joining calls.
    /// </summary>
    [Guid("56a86895-0ad4-11ce-b03a-0020af0ba770")]
    public interface IBaseFilter
    {
    }

    public interface IGraphBuilder
    {
    }

    public interface IFilterGraph2 : IGraphBuilder
    {
        int AddFilter(IBaseFilter filter, string name);
    }

    public interface ICaptureGraphBuilder2
    {
        int SetFiltergraph(IGraphBuilder graph);
        int FindInterface(DsGuid category, DsGuid type, IBaseFilter filter, Guid iid, ref object obj);
        int RenderStream(DsGuid category, DsGuid type, object source, IBaseFilter compressor, IBaseFilter renderer);
    }

    public interface IMediaEventEx
    {
    }

    public interface IMediaSample
    {
    }

    public interface ISampleGrabberCB
    {
        int SampleCB(double sampleTime, IMediaSample sample);
        int BufferCB(double sampleTime, IntPtr buffer, int bufferLen);
    }

    public interface ISampleGrabber
    {
        int SetBufferSamples(bool bufferThem);
        int SetOneShot(bool oneShot);
        int SetCallback(ISampleGrabberCB callback, int whichMethodToCallback);
    }

    [Guid("C6E13340-30AC-11d0-A18C-00A0C9118956")]
    public interface IAMStreamConfig
    {
        int GetFormat(ref AMMediaType mediaType);
        int SetFormat(AMMediaType mediaType);
    }

    [Guid("55272A00-42CB-11CE-8135-00AA004BB851")]
    public interface IPropertyBag
    {
        int Read(string propertyName, ref object value, IntPtr errorLog);
    }

    /// <summary>
    /// Only formatPtr is kept here. DirectShow's AM_MEDIA_TYPE also carries the major type,
    /// subtype, format type and format size.
    /// </summary>
    public class AMMediaType
    {
        public IntPtr formatPtr;
    }

    public class DsGuid
    {
        private Guid guid;

        public DsGuid(Guid g)
        {
            guid = g;
        }

        public static explicit operator DsGuid(Guid g)
        {
            return new DsGuid(g);
        }
    }

    public static class PinCategory
    {
        public static readonly Guid Capture = new Guid("fb6c4281-0353-11d1-905f-0000c0cc16ba");
    }

    public static class MediaType
    {
        public static readonly Guid Audio = new Guid("73647561-0000-0010-8000-00AA00389B71");
    }
}
