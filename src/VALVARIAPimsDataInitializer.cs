namespace BelneLia.TorroRex.ServiceHostWrapper
{
    using Unity;
    using UI.Infrastructure;

    public class VALVARIAPimsDataInitializer
    {        
        private IValvariaServicer _valvariaServicer;

        public VALVARIAPimsDataInitializer()
        {
        }      
        
        /// <summary>
        ///     Gets or sets the Unity container used for the service.
        /// </summary>
        [Dependency]
        public IUnityContainer UnityContainer { get; set; }
        
        /// <summary>
        /// Resolved by the named registration "VALVARIAServicer" and cached once it is non-null. A
        /// null result is not cached, so the next access tries again.
        /// </summary>
        private IValvariaServicer ValvariaServicer => _valvariaServicer ?? (_valvariaServicer = UnityContainer?.Resolve<IValvariaServicer>("VALVARIAServicer"));

        /// <summary>
        /// Does nothing when no container was injected or no servicer is registered.
        /// </summary>
        public void InitializePimsData()
        {
            if (UnityContainer == null)
            {
                return;
            }

            if (ValvariaServicer == null)
            {
                return;
            }

            var command = new VALVARIAServicerCommand
            {
                Name = "IntializePimsDataByFile"
            };

            // The servicer reads these parameters by position: the document, its current case,
            // then the five file names in the same order as the parts of VALVARIAPimsData. The
            // document is resolved twice, and whether both calls return one instance depends on
            // its registration.
            command.Input.AddParameter(this.UnityContainer.Resolve<IValvariaDocument>());
            command.Input.AddParameter(this.UnityContainer.Resolve<IValvariaDocument>().GetCurrentCase());
            command.Input.AddParameter("MyAssayExcelFiles.json");
            command.Input.AddParameter("MyAssayLibraryInfoList.json");
            command.Input.AddParameter("MyPimsAssays.json");
            command.Input.AddParameter("MySupplies.json");
            command.Input.AddParameter("MyDistillationUnits.json");

            // Execute the command.
            ValvariaServicer.RunCommand(command);
        }
    }
}
