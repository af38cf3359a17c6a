/*
 * Simulates one production step. Each call of the PLC callback registered in the constructor
 * creates a product and hands it to the base class's product event, CSV writer and message event.
 * Unless MES is disabled, it then uploads a three-field record for this step and reports the MES
 * reply's code and message.
 */
using System;
using DataCollection;
using Newtonsoft.Json.Linq;

namespace StationExample
{
    /// <summary>
    /// 示例工位：PLC的M0(产品到位)置位时生成1个产品，写入CSV并上传MES
    /// </summary>
    public class ExampleStep : SinglePlcTcsStep
    {
        /// <summary>
        /// Pre-incremented for each product, so Ids start at 1 and the uploaded example_value runs
        /// 1.5, 3.0, 4.5 for Ids 1, 2, 3.
        /// </summary>
        private long mProductId;
        private StepData mStep = new StepData("example", "示例工序");

        public ExampleStep(short plcPort, string? mesRoot)
        {
            // A null root leaves MesApi.ServerRoot as it is.
            if (mesRoot != null)
            {
                MesApi.ServerRoot = mesRoot;
            }
            mStep.AddItem("example_value", "测量值", "float", 0f);
            StepList.Add(mStep);
            InitPlc(new MelsecPlc(), ProcessStrategy.Continous, "127.0.0.1", plcPort, "M100", 1000, ProductReady_ValueChanged);
            IoEvent.AddAddress("M0", "产品到位");
        }

        public override Type StepProductType => typeof(Product);

        public override string ComponentName => "cell";

        private void ProductReady_ValueChanged(string address, bool isReset)
        {
            // Code is "EX" plus the local time to the millisecond (17 digits); Site records the
            // address that triggered the callback.
            var p = new Product { Id = ++mProductId, Code = "EX" + DateTime.Now.ToString("yyyyMMddHHmmssfff"), Status = 1, Site = address };
            Products.Add(p);
            EmitNewProduct(p);
            WriteProductToCsv(p);
            EmitNewMsg(PLC.Name, "新产品: " + p.Code, StepMsgType.Info);
            if (IsMesDisabled)
            {
                return;
            }
            var data = new JObject
            {
                { ComponentName + "_code", p.Code },
                { "example_value", 1.5f * p.Id },
                { mStep.Name + "_time", p.CreatedTime.ToString("yyyy-MM-dd HH:mm:ss") }
            };
            var reply = MesApi.uploadStepData(ComponentName, mStep.Name, true, data);
            EmitNewMsg("MES", p.Code + ": " + reply["code"] + " " + reply["msg"], StepMsgType.Info);
        }
    }
}
