namespace MovieMaker.Communication
{
    /// <summary>
    /// A call to the engine: Path is "Module.Action", Data its argument.
    /// </summary>
    public class RequestEntity
    {
        public string Path { get; set; }

        public object Data { get; set; }
    }

    /// <summary>
    /// The engine's answer: Code 1 is success, Data the result.
    /// </summary>
    public class ResponseEntity
    {
        public int Code { get; set; }

        public object Data { get; set; }
    }

    /// <summary>
    /// The engine's players.
    /// </summary>
    public enum EPort
    {
        PC,
        PreviewMPE
    }
}
