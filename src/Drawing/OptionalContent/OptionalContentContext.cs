/*
 * Answers whether a layer is on under one configuration: the layer's own entry in States wins,
 * else the base state decides.
 */
namespace Dalronia.Drawing.OptionalContent
{
    /// <summary>
    /// The layer states a reader sees under one configuration.
    /// </summary>
    internal class OptionalContentContext
    {
        private readonly OptionalContentGroup configuration;

        public OptionalContentContext(OptionalContentGroup configuration)
        {
            this.configuration = configuration;
        }

        public bool IsOn(OptionalContentEntry entry)
        {
            bool on;
            if (configuration.States.TryGetValue(entry, out on))
                return on;
            // A null base state counts as on, like true; only an explicit false turns unlisted
            // layers off.
            return configuration.BaseState != false;
        }
    }
}
