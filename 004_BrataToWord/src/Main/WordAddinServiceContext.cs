/*
 * Sets up the add-in level service container as a child of the ribbon container. It registers the
 * Word marking options and a session context factory in it, and hooks a Word ribbon controller
 * factory into the ribbon controller registry. All of this happens inside the constructor, and
 * disposing the context disposes that container.
 */
using log4net;
using BrataTo.Common.Main;
using BrataTo.Common.Main.Views;
using BrataTo.Core;
using BrataTo.Word.RequirementMarking.Options;
using System.Collections.Generic;


namespace BrataTo.Word.Main
{
    sealed class WordAddinServiceContext : IServiceContext
    {
        public System.IServiceProvider ServiceProvider => _serviceContainer;


        public WordAddinServiceContext(WordRibbonServiceContext parentContext)
        {
            if (parentContext == null)
                throw new System.ArgumentNullException(nameof(parentContext));

            _logger.DebugFormat("Creating {0}...", nameof(WordAddinServiceContext));

            // Build inner container as a child of the ribbon container
            ContextBuilder ctx = new ContextBuilder(parentContext.ServiceProvider);

            // The cast is needed because services are added through QvsServiceProvider. The
            // container is assigned here, before the ribbon factory below receives this context.
            _serviceContainer = (QvsServiceProvider)ctx.Build();

            // Supply any services specific to the Word Addin here

            _serviceContainer.AddService<IReadOnlyList<IWordMarkingOption>>(
                new IWordMarkingOption[]
                {
                    new SingleMarkMarkingOption(),
                    new PerParagraphMarkingOption(),
                    new TableColumnWithIdMarkOption(),
                    new TableRowMarkingOption(),
                    new WholeTableMarkingOption()
                }
            );

            // Create session context factory
            _serviceContainer.AddService(new SessionServiceContextFactory(_serviceContainer));

            // Assign the add-in specific RibbonControllerFactory to the UI registry
            WordRibbonControllerFactory factory = new WordRibbonControllerFactory(this);
            // GetRequired expects the registry to be resolvable from this container. The factory
            // is assigned only after the marking options and the session factory are registered.
            RibbonControllerRegistry uiRegistry = _serviceContainer.GetRequired<RibbonControllerRegistry>();
            uiRegistry.AssignFactory(factory);

            _logger.DebugFormat("{0} created.", nameof(WordAddinServiceContext));
        }

        public void Dispose()
        {
            _serviceContainer.Dispose();
        }


        private readonly QvsServiceProvider _serviceContainer;

        private static readonly ILog _logger = LogManager.GetLogger(typeof(WordAddinServiceContext));
    }
}
