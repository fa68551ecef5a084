using System.Collections.Generic;
using Worm.Features;

namespace Hydra.Enova
{
    /// <summary>
    /// Reprezentuje zestaw IFeature dla podmiotów eNova, takiech jak klient (<see cref="Contractor"/>), ... .
    /// </summary>
    public sealed class EnovaFeatureSet : Worm.DbSet<EnovaFeature>, IFeatureSet
    {
        private readonly IEnovaObject _dbObject;
        private EnovaFeatureDef[] _definitions;

        /// <summary>
        /// Inicjuje nową instancję obiektu <see cref="EnovaFeatureSet"/>.
        /// </summary>
        /// <param name="dbObject">Obiekt z eNova, któremu przypisany jest ten zestaw właściwości.</param>
        public EnovaFeatureSet(IEnovaObject dbObject)
        {
            _dbObject = dbObject;
        }

        IEnumerator<IFeature> IEnumerable<IFeature>.GetEnumerator() => ((IEnumerable<EnovaFeature>)this).GetEnumerator();

        /// <summary>
        /// Pobiera listę dostępnych definicji właściwości.
        /// </summary>
        public EnovaFeatureDef[] Definitions => _definitions ?? (_definitions = EnovaFeatureDef.LoadDefs(_dbObject.EnovaObjectName));

        /// <summary>
        /// Pobiera właściwość na podstawie podanej definicji.
        /// </summary>
        /// <param name="definition">Definicja właściwości.</param>
        /// <returns><see cref="EnovaFeature"/> dla definicji podanej jako parametr.</returns>
        public new EnovaFeature this[EnovaFeatureDef definition]
        {
            get
            {
                if (definition == null)
                    return null;
                var feature = Get(f => f.Name == definition.Shortcut);
                if (feature != null)
                    return feature;
                feature = EnovaFeature.Get(definition, _dbObject) ?? definition.CreateFeature(_dbObject);
                Add(feature);
                return feature;
            }
        }

        IFeature IFeatureSet.this[IFeatureDef definition] => this[(EnovaFeatureDef)definition];

        /// <summary>
        /// Pobiera właściwość na podstawie skrótu definicji.
        /// </summary>
        /// <param name="featureShortcut">Skrót definicji właściwości.</param>
        /// <returns><see cref="EnovaFeature"/> dla definicji o podanym skrócie.</returns>
        public IFeature this[string featureShortcut] => this[GetDefinition(featureShortcut)];

        /// <summary>
        /// Pobiera listę dostępnych definicji właściwości.
        /// </summary>
        public IEnumerable<IFeatureDef> GetDefinitions()
        {
            return Definitions;
        }

        private EnovaFeatureDef GetDefinition(string featureShortcut)
        {
            string objectType = _dbObject.EnovaObjectName;
            return EnovaFeatureDef.GetDef(featureShortcut, objectType);
        }
    }
}
