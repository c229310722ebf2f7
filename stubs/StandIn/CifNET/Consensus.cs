// Stand-in for the host's API (Bentley.CifNET.SDK, .SDK.Edit, .Formatting and
// .ContentManagementModel): the connection to a model's civil data, the edit connection on the active
// model, unit settings and feature settings objects. Not the real library.
using System;
using System.Collections.Generic;
using System.Linq;
using Bentley.CifNET.GeometryModel.SDK;
using Bentley.DgnPlatformNET;
using Bentley.MstnPlatformNET;

namespace Bentley.CifNET.SDK
{
    public class ConsensusConnection : IDisposable
    {
        public ConsensusConnection(DgnModelRef modelRef) { Model = modelRef?.Target; }

        internal DgnModel Model { get; }

        public GeometricModel GetActiveGeometricModel() => Model == null ? null : new GeometricModel(Model);

        public void Dispose() { }
    }

    public class ConsensusItem
    {
        internal ConsensusItem(object domainObject) { DomainObject = domainObject; }
        public object DomainObject { get; }
    }
}

namespace Bentley.CifNET.SDK.Edit
{
    /// <summary>
    /// The edit connection on the active model. Alignments and profiles are written to the model as
    /// they are made, so transient mode and persisting change nothing.
    /// </summary>
    public class ConsensusConnectionEdit : ConsensusConnection
    {
        private ConsensusConnectionEdit(DgnModel model) : base(model) { }

        public static ConsensusConnectionEdit GetActive() => new ConsensusConnectionEdit(Session.Instance.GetActiveDgnModel());

        public IEnumerable<GeometricModel> GetAllGeometricModels() => Model.File.Models.Select(m => new GeometricModel(m)).ToList();

        public void StartTransientMode() { }

        public void PersistTransients() { }
    }
}

namespace Bentley.CifNET.Formatting
{
    public static class FormatSettingsConstants
    {
        /// <summary>Metres per master unit of the active model.</summary>
        public static double GetMasterUnitsToMeters()
        {
            var info = Session.Instance.GetActiveDgnModel().GetModelInfo();
            return info.UorPerMaster / info.UorPerMeter;
        }
    }
}

namespace Bentley.CifNET.ContentManagementModel
{
    public class ObjectSettings
    {
        internal ObjectSettings(string name) { Name = name; }
        public string Name { get; }
    }
}
