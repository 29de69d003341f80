using System;

namespace APIResponses
{
    /// <summary>
    /// One character of the catalogue reply.
    /// </summary>
    [Serializable]
    public class CharacterResponse : CharacterDetail
    {
    }
}
