/*
 * Hooks into document formatting while the host runs: StartAsync subscribes to settings changes
 * and registers BeforeFormatDocument, and StopAsync disposes both. Every document first has its
 * closed_session_cash_sum section replaced by a cash line taken from the last stored cash register
 * state. Logos are then added only when the markup holds a section named by the
 * PrintReceiptTemplate setting. The document is changed in place and returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.Extensions.Hosting;
using Brarovo.Front.Api.Data.Print;
using Brarovo.Front.Api.MivoZo.CashRegister.RegisterFactory;
using Brarovo.Front.Api.MivoZo.DAL;
using Brarovo.Front.Api.MivoZo.Resources;
using Brarovo.Front.Api.MivoZo.Services.LogoManager;

namespace Brarovo.Front.Api.MivoZo.Services.FormatDocument
{
    internal class BeforeFormatDocumentHandler : IHostedService, IDisposable
    {
        private readonly IStorage _dbStorage;
        private readonly IEfstaFactory _efstaFactory;
        private readonly IDocumentLogoManager _documentLogoManager;
        /// <summary>
        /// Null until the first settings value arrives. While it is null, only a section without a
        /// name attribute passes the template check, since both compared values are then null.
        /// </summary>
        private FRSettings _settings;
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

        public BeforeFormatDocumentHandler(IStorage dbStorage, IEfstaFactory efstaFactory, IDocumentLogoManager documentLogoManager)
        {
            _dbStorage = dbStorage;
            _efstaFactory = efstaFactory;
            _documentLogoManager = documentLogoManager;
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            // Each settings update replaces the stored value; the handler reads whichever one is
            // current.
            _subscriptions.Add(_efstaFactory.SettingsChanged.Subscribe(s => { _settings = s; }));
            _subscriptions.Add(PluginContext.Operations.RegisterBeforeFormatDocumentHandler(BeforeFormatDocument));

            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            // Stopping is the only cleanup, since Dispose does nothing; it removes both the
            // settings subscription and the document handler.
            _subscriptions.Dispose();
            return Task.CompletedTask;
        }

        public void Dispose()
        {
        }

        private Document BeforeFormatDocument((Guid OrderId, Document Document) arg)
        {
            UpdateXReport(arg.Document.Markup.Elements());

            if (IsFooterAndHeaderNotRequired(arg))
                return arg.Document;

            AddHeaderAndFooterLogo(arg);

            return arg.Document;
        }

        /// <summary>
        /// Only direct children of the markup root are checked, so a nested section with that name
        /// stays unchanged.
        /// </summary>
        private void UpdateXReport(IEnumerable<XElement> elements)
        {
            foreach (var element in elements)
            {
                if (element.Name.LocalName == "section")
                {
                    var nameAttribute = element.Attribute("name");
                    if (nameAttribute?.Value == "closed_session_cash_sum")
                    {
                        var cashRegisterState = _dbStorage.GetLastCashRegisterState();

                        // Inserted after the section, which is then removed, so the cash line
                        // takes its place. With "{0} : {1:f2}", a value of 150.5 prints as
                        // "<label> : 150.50".
                        element.AddAfterSelf(
                            new XElement("f0", string.Format("{0} : {1:f2}", EfstaResources.CashAtStart,
                                cashRegisterState.Cache)));

                        element.Remove();
                    }
                }
            }
        }

        /// <summary>
        /// Markup named "pulse" never gets logos. Otherwise the section name is matched
        /// case-insensitively, so template "Receipt" matches name="receipt".
        /// </summary>
        private bool IsFooterAndHeaderNotRequired((Guid OrderId, Document Document) arg)
        {
            return arg.Document.Markup.Name == "pulse"
                   || !arg.Document.Markup.Elements("section").Any(x =>
                       string.Equals(x.Attribute("name")?.Value, _settings?.PrintReceiptTemplate?.Value,
                           StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The header image becomes the first child and the footer image the last, each holding
        /// base64 text. A null logo adds nothing.
        /// </summary>
        private void AddHeaderAndFooterLogo((Guid OrderId, Document Document) arg)
        {
            if (_documentLogoManager.HeaderLogo != null)
            {
                arg.Document.Markup.AddFirst(new XElement("image",
                    Convert.ToBase64String(_documentLogoManager.HeaderLogo)));
            }

            if (_documentLogoManager.FooterLogo != null)
            {
                arg.Document.Markup.Add(new XElement("image",
                    Convert.ToBase64String(_documentLogoManager.FooterLogo)));
            }
        }
    }
}
