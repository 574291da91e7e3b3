/*
 * Registers the final fiscal invoice for an order. After the duplicate check, a payment already
 * stored for the order either yields its rebuilt result, when it looks successfully registered, or
 * stops the call with an error, so a stored payment is not registered again. Otherwise the receipt
 * is linked to the order's bill or to its latest prepayment and extended with prepayment
 * resolution lines. It is then registered and stored, and the order's prepayment records are
 * cleared.
 */
using Newtonsoft.Json;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.MivoZo.CashRegister.RegisterFactory;
using Brarovo.Front.Api.MivoZo.DAL.Entities;
using Brarovo.Front.Api.MivoZo.EfstaProtocol;
using Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO;
using Brarovo.Front.Api.MivoZo.Extensions;
using Brarovo.Front.Api.MivoZo.Resources;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Data.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brarovo.Front.Api.MivoZo.CashRegister
{
    partial class MivoZoCashRegister
    {
        private CashRegisterResult DoFiscalInvoice(ChequeTask chequeTask, IOrder order, IOperationService operationService)
        {
            var trDto = TransactionFactory.CreateOrder(chequeTask, order);
            if (IsDuplicateOfLastTransaction(trDto))
            {
                return null;
            }

            PluginContext.Log.DebugInfo($"Start of payment for order #{chequeTask.OrderNumber} ({chequeTask.OrderId}).");

            // Runs after the duplicate check, so a stored result is returned only for a receipt
            // the service has not just seen.
            if (TryGetCachedPaymentResult(chequeTask.OrderId, chequeTask.OrderNumber, out var cachedResult))
            {
                return cachedResult;
            }
            return RegisterAndPersistInvoice(chequeTask, order, operationService, trDto);
        }

        private CashRegisterResult RegisterAndPersistInvoice(ChequeTask chequeTask, IOrder order, IOperationService operationService, Transaction trDto)
        {
            var (updatedTransaction, response) = CreateInvoiceTransaction(chequeTask.OrderId, order.GroupOrderId, trDto);

            // An error code throws before anything is stored, so the order's prepayment records
            // stay in storage.
            if (response.TraC.Result.ErrorCode != null)
                throw new DeviceException(EfstaResources.PaymentErrorFormat,
                    chequeTask.OrderNumber, response.TraC.Result.ErrorCode);

            // This record is what TryGetCachedPaymentResult finds on a later attempt and what a
            // refund reads. Storing it before CheckError keeps it even when that check throws.
            DbStorage.CreatePaymentTransaction(chequeTask.OrderId, new TransactionInfo(updatedTransaction, response).SerializeToJson(true), string.Empty);
            // The prepayments are resolved by this invoice, so their records are dropped from
            // storage.
            DbStorage.RemovePrepaymentTransactions(chequeTask.OrderId);
            APIService.CheckError(response.TraC.Result);
            SaveNIF(chequeTask.CustomerDetailsInfo, order, operationService);

            return GetCashRegisterData(response.TraC, updatedTransaction);
        }

        private bool TryGetCachedPaymentResult(Guid orderId, int orderNumber, out CashRegisterResult result)
        {
            result = null;
            var paymentTransactionEntity = DbStorage.GetPaymentTransaction(orderId);
            if (paymentTransactionEntity is null)
            {
                return false;
            }
            var transactionInfo = JsonConvert.DeserializeObject<TransactionInfo>(paymentTransactionEntity.TransactionInfo);
            if (IsSuccessfullyRegistered(transactionInfo))
            {
                result = GetCashRegisterData(transactionInfo.TransactionResponseData.TraC, transactionInfo.TransactionData);
                return true;
            }

            // A stored payment that is not recognized as successful blocks a new registration for
            // the order.
            throw new DeviceException($"There is stored transaction to payment of order #{orderNumber} ({orderId}).");
        }

        private static bool IsSuccessfullyRegistered(TransactionInfo ti)
        {
            // Successful means no result or a result code of 0, a non-empty fiscal number, and a
            // document number that parses as an integer, such as 42.
            return (ti.Result == null || ti.Result.ResultCode == 0)
                && !string.IsNullOrEmpty(ti.FiscalNumber)
                && int.TryParse(ti.DocumentNumber, out _);
        }

        private (Transaction, RootTransactionCompletion) CreateInvoiceTransaction(
            Guid orderId, Guid? groupOrderId, Transaction transaction)
        {
            // The bill stored for the order is tried first, then the one for its group order; with
            // no group order the lookup uses Guid.Empty.
            var lastTransaction = (DbStorage.GetBillTransaction(orderId)
                ?? DbStorage.GetBillTransaction(groupOrderId ?? Guid.Empty))?.TransactionInfo;
            if (!string.IsNullOrEmpty(lastTransaction))
            {
                var parsedTi = JsonConvert.DeserializeObject<TransactionInfo>(lastTransaction);
                transaction.SimpleReceipt.RefFiscalNumber = parsedTi?.FiscalNumber;
            }

            // Runs after the bill link, so when prepayments exist the fiscal number of the last
            // one replaces the bill's reference.
            ApplyPrepaymentResolution(orderId, transaction);

            var transactionResponse = APIService.Register(transaction);
            return (transaction, transactionResponse);
        }

        private void ApplyPrepaymentResolution(Guid orderId, Transaction transaction)
        {
            // With no stored prepayments the receipt is sent as built.
            var prepayments = DbStorage.GetPrepaymentTransactions(orderId);
            if (prepayments.Count is 0)
            {
                return;
            }
            var transactions = prepayments
                .Select(p => JsonConvert.DeserializeObject<TransactionInfo>(p.TransactionInfo))
                .ToList();
            // Only the advance lines of each stored prepayment receipt are resolved.
            var advPositionLines = transactions.SelectMany(i => i.TransactionData
                .SimpleReceipt.Positions.Where(p => p.PositionSubType.GetValueOrDefault() == PositionType.Adv));
            // The current position count is passed so the new lines follow the existing ones; with
            // three positions the factory gets 3.
            var resolutionLines = PositionLineFactory.CreatePrepaymentResolutionLines(
                advPositionLines, transaction.SimpleReceipt.Positions.Count);
            transaction.SimpleReceipt.Positions.AddRange(resolutionLines);
            // The total is recomputed over every position, including the appended resolution
            // lines, so it matches the lines that are sent.
            transaction.SimpleReceipt.Total = transaction.SimpleReceipt
                .Positions.Sum(p => p.Amount.FromMoneyStringToDecimal()).ToMoneyString();
            // Bind to the last in sequence
            transaction.SimpleReceipt.RefFiscalNumber = transactions.Last().FiscalNumber;
        }
    }
}
