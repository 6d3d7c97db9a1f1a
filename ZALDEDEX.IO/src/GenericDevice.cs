namespace ZALDEDEX.IO
{
    public class GenericDevice : Device<ResponseData<string>, IGPIB, ISERIAL, ICAN, ITCP, IUDP, ITEXT, IFNGEN>
    {
        /// <summary>
        /// Over GPIB the device is triggered first by default, so the reply read afterwards belongs
        /// to a fresh measurement; set TriggerBeforeGetData to false to read without triggering.
        /// </summary>
        protected override void GetData(IGPIB adapter, ResponseData<string> data)
        {
            if (TriggerBeforeGetData)
            {
                this.Trigger();
            }

            data.SetData(Read(2048));
        }
        public void Trigger() => GPIB.Trigger(this);
        public void Clear() => GPIB.Clear(this);
        public void Local() => GPIB.Local(this);
        public void Remote() => GPIB.Remote(this);
        public bool TriggerBeforeGetData { get; set; } = true;
        protected override void GetData(ISERIAL adapter, ResponseData<string> data) => data.SetData(Read(2048));
        protected override void GetData(ICAN adapter, ResponseData<string> data) => data.SetData(Read(2048));
        protected override void GetData(ITCP adapter, ResponseData<string> data) => data.SetData(Read(2048));
        protected override void GetData(IUDP adapter, ResponseData<string> data) => data.SetData(Read(2048));
        /// <summary>
        /// The function generator path never reads from the bus; the reply is the text form of the
        /// adapter's F() value.
        /// </summary>
        protected override void GetData(IFNGEN adapter, ResponseData<string> data) => data.SetData(adapter.F().ToString());
        protected override void GetData(ITEXT adapter, ResponseData<string> data) => data.SetData(Read(2048));
    }
}
