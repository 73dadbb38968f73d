/*
 * Terminal operations the processors and the plug-in call: a periodic remote-pay pass, paying an
 * order's payment item, cancelling by order, and adjusting a payment's tip.
 */
using System;
using Plugin.App.Models;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;

namespace Plugin.App.Interfaces
{
    public interface IDejavooTerminalService
    {
        void RemotePay(IOperationService operationService);

        DejavooPayData Pay(IOrder order, IPaymentItem payment, IPaymentDataContext context, IOperationService operationService);

        void Cancel(Guid? orderId, IPaymentDataContext context);

        void AdjustTipToPayment(IOrder order, IPaymentItem payment, decimal tip, IOperationService operationService);
    }
}
