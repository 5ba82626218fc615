/*
 * Pairs the source and target connection arguments for one numbered job; all three values are set
 * once in the constructor and cannot change afterwards.
 */
using Sitecore.DALSALIA.UI.Data.Form;

namespace Sitecore.DALSALIA.UI.DC.Data
{
    public class Work
    {
        public Work(ProviderArgs sourceArgs, ProviderArgs targetArgs, int number)
        {
            SourceArgs = sourceArgs;
            TargetArgs = targetArgs;
            Number = number;
        }
        public int Number { get; private set; }

        public ProviderArgs SourceArgs { get; private set; }

        public ProviderArgs TargetArgs { get; private set; }
    }
}
